using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Services.Messages;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Services.Models.Call;

namespace Selrodex.UnifiedClient.Services.Call;

/// <summary>
/// Service that exposes features around pan-zoom transformations of
/// video streams associated with a given call.
/// </summary>
public partial class StreamPanZoomService : ServiceBase<StreamPanZoomNotificationCode>, IStreamPanZoomService
{
    /// <summary>
    /// Return a dictionary of stream ids and their associated pan-zoom transformations.
    /// Note that IsCallContainerReady property must be true to call this method.
    /// </summary>
    public IReadOnlyDictionary<string, StreamPanZoomTransformation> StreamPanZoomTransformations => _streamPanZoomTransformations.AsReadOnly();

    /// <summary>
    /// Event that triggers when a pan-zoom transformation has been updated due to a user
    /// interaction of the video stream in the connector applications.
    /// </summary>
    public event EventHandler<StreamPanZoomTransformationUpdatedEventsArgs>? StreamPanZoomTransformationUpdated;

    /// <summary>
    /// Notifies of when the call container is ready to interact with.
    /// This happens after the pan-zoom Initialize method has been called.
    /// </summary>
    [ObservableProperty]
    private bool _isCallContainerReady;

    private readonly ILogger<StreamPanZoomService> _logger;
    private ICallSharedMapContainer? _callSharedMapContainer;
    private Dictionary<string, StreamPanZoomTransformation> _streamPanZoomTransformations = [];

    /// <summary>
    /// Handles stream pan-zoom functionality.
    /// </summary>
    public StreamPanZoomService(IBaseServices services, ILogger<StreamPanZoomService> logger)
    : base(services)
    {
        _logger = logger;
        Initialization = InitializeAsync();
    }

    /// <summary>
    /// Message handler that is raised when a call state has been updated.
    /// </summary>
    public void Receive(CallMessage callMessage)
    {
        if (callMessage.Type == CallMessageType.StateChanged && callMessage.State == CallState.Disconnecting)
        {
            _callSharedMapContainer?.UnregisterPanZoomTransformationUpdatedCallback();
            _streamPanZoomTransformations = [];
        }
    }

    /// <summary>
    /// Message handler that is raised when call container information has been updated.
    /// </summary>
    public async void Receive(CallContainerMessage callContainerMessage)
    {
        if (callContainerMessage.Type == CallContainerMessageType.Connect)
        {
            _callSharedMapContainer = callContainerMessage.Container;
            if (_callSharedMapContainer != null && _callSharedMapContainer.IsPanZoomAvailable)
            {
                _callSharedMapContainer.RegisterPanZoomTransformationUpdatedCallback(HandlePanZoomTransformationUpdated);

                try
                {
                    _streamPanZoomTransformations = await _callSharedMapContainer.GetAllPanZoomTransformationsAsync();

                    IsCallContainerReady = true;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to retrieve pan-zoom transformations from the call container.");
                    ResetServiceState();
                }
            }
            else
            {
                if (_callSharedMapContainer != null && !_callSharedMapContainer.IsPanZoomAvailable)
                {
                    NotificationHelper.RaiseError(StreamPanZoomNotificationCode.PanZoomFeatureUnavailable);
                }
                ResetServiceState();
            }
        }
        else if (callContainerMessage.Type == CallContainerMessageType.Disconnect)
        {
            ResetServiceState();
        }
        else if (callContainerMessage.Type == CallContainerMessageType.CreateFailure)
        {
            ResetServiceState();
        }
    }

    /// <summary>
    /// Return the associated pan-zoom transformation for a given stream id.
    /// Note that IsCallContainerReady property must be true to call this method.
    /// </summary>
    public StreamPanZoomTransformation? GetStreamPanZoomTransformation(string streamId)
    {
        if (_streamPanZoomTransformations.TryGetValue(streamId, out var panZoomTransformation))
        {
            return panZoomTransformation;
        }
        return null;
    }

    /// <summary>
    /// Sets a pan-zoom transformation for a given stream id asynchronously.
    /// Note that IsCallContainerReady property must be true to call this method.
    /// </summary>
    public async Task SetStreamPanZoomTransformationAsync(StreamPanZoomTransformation streamPanZoomTransformation)
    {
        if (_callSharedMapContainer != null)
        {
            await _callSharedMapContainer.SetPanZoomTransformationAsync(streamPanZoomTransformation.StreamId, streamPanZoomTransformation);
        }
    }

    private void HandlePanZoomTransformationUpdated(string streamId, StreamPanZoomTransformation streamPanZoomTransformation)
    {
        _streamPanZoomTransformations[streamId] = streamPanZoomTransformation;

        StreamPanZoomTransformationUpdated?.Invoke(this, new StreamPanZoomTransformationUpdatedEventsArgs(streamPanZoomTransformation));
    }

    /// <inheritdoc/>
    private Task InitializeAsync()
    {
        RegisterEvents();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Register Events to allow this service to receive messages.
    /// </summary>
    private void RegisterEvents() => MessengerService.RegisterAll(this);

    private void ResetServiceState()
    {
        _callSharedMapContainer?.UnregisterPanZoomTransformationUpdatedCallback();

        _streamPanZoomTransformations = [];
        IsCallContainerReady = false;
        _callSharedMapContainer = null;
    }
}
