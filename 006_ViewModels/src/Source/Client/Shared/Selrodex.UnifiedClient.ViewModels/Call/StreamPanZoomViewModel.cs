/*
 * Keeps one zoom level for a single participant's media stream and keeps it in step with a shared
 * pan/zoom service. Local commands compute a new ZoomFactor, raise PanZoomUpdated, and then push
 * the scale to the service, but only once the call container is ready. Two kinds of signal pull
 * the stored scale back and overwrite the local value: transformation updates for this StreamId,
 * and changes to container readiness. Dispose detaches only the transformation-updated handler.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Utility.Extensions;

namespace Selrodex.UnifiedClient.ViewModels.Call;

public partial class StreamPanZoomViewModel : ObservableObject, IStreamPanZoomViewModel
{
    /// <summary>
    /// Zoom is bounded to the range 1x to 6x; CanZoomIn and CanZoomOut test against these bounds.
    /// </summary>
    private static readonly float MinZoomFactor = 1.0f;
    private static readonly float MaxZoomFactor = 6.0f;
    /// <summary>
    /// Steps are exponents, not additive amounts: one button step multiplies the zoom by e^0.2 ≈
    /// 1.221, and one pinch step by e^0.05 ≈ 1.051.
    /// </summary>
    private static readonly float NonPinchZoomStep = 0.2f;
    private static readonly float PinchZoomStep = 0.05f;

    private readonly MediaStreamType _mediaStreamType;
    private readonly string _streamOwnerParticipantId;
    private readonly ICallService _callService;
    private readonly IStreamPanZoomService _streamPanZoomService;
    private bool _disposed;

    /// <summary>
    /// Every change to ZoomFactor re-evaluates both zoom commands, so ZoomIn disables at 6.0 and
    /// ZoomOut disables at 1.0.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ZoomInCommand))]
    [NotifyCanExecuteChangedFor(nameof(ZoomOutCommand))]
    private float _zoomFactor = 1.0f;

    public event EventHandler? PanZoomUpdated;

    /// <summary>
    /// Combines the stream type and owner, for example "&lt;type&gt;-&lt;participantId&gt;". It is
    /// both the key written to the service and the filter for incoming updates.
    /// </summary>
    public string StreamId => $"{_mediaStreamType}-{_streamOwnerParticipantId}";

    public StreamPanZoomViewModel(MediaStreamType mediaStreamType, string streamOwnerParticipantId, ICallService callService, IStreamPanZoomService panZoomTransformationsService)
    {
        _mediaStreamType = mediaStreamType;
        _streamOwnerParticipantId = streamOwnerParticipantId;
        _callService = callService;
        _streamPanZoomService = panZoomTransformationsService;

        // When container readiness changes, the view model re-reads any scale already stored for
        // this stream.
        _streamPanZoomService.RegisterPropertyChangedCallback(nameof(IStreamPanZoomService.IsCallContainerReady), HandleIsCallContainerReadyChanged);
        _streamPanZoomService.StreamPanZoomTransformationUpdated += PanZoomTransformationsService_StreamPanZoomTransformationUpdated;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _streamPanZoomService.StreamPanZoomTransformationUpdated -= PanZoomTransformationsService_StreamPanZoomTransformationUpdated;
            }

            _disposed = true;
        }
    }

    /// <summary>
    /// Resets, notifies and pushes even when the zoom is already 1.0. This makes sure the shared
    /// state is rewritten.
    /// </summary>
    [RelayCommand]
    public async Task ResetPanZoomAsync()
    {
        ZoomFactor = 1.0f;
        PanZoomUpdated?.Invoke(this, EventArgs.Empty);
        await SetSynchronizedStreamPanZoomTransformationAsync();
    }

    [RelayCommand(CanExecute = nameof(CanZoomIn))]
    public async Task ZoomInAsync(bool isPinchZoom)
    {
        await ZoomAsync(true, isPinchZoom);
    }

    private bool CanZoomIn()
    {
        return ZoomFactor < MaxZoomFactor;
    }

    [RelayCommand(CanExecute = nameof(CanZoomOut))]
    public async Task ZoomOutAsync(bool isPinchZoom)
    {
        await ZoomAsync(false, isPinchZoom);
    }

    private async Task ZoomAsync(bool zoomIn, bool isPinchZoom)
    {
        // Example: zooming out from 1.221 by e^-0.2 gives 1.0. Zooming in from 5.5 by e^0.2 gives
        // about 6.72, which the next line clamps to 6.0.
        float zoomFactor = ZoomFactor * (float)Math.Exp((zoomIn ? 1 : -1) * (isPinchZoom ? PinchZoomStep : NonPinchZoomStep));
        zoomFactor = Math.Clamp(zoomFactor, MinZoomFactor, MaxZoomFactor);
        // When clamping leaves the value unchanged, for example at 6.0, nothing is raised or
        // pushed.
        if (zoomFactor != ZoomFactor)
        {
            ZoomFactor = zoomFactor;
            PanZoomUpdated?.Invoke(this, EventArgs.Empty);
            await SetSynchronizedStreamPanZoomTransformationAsync();
        }
    }

    private bool CanZoomOut()
    {
        return ZoomFactor > MinZoomFactor;
    }

    /// <summary>
    /// The service raises updates for every stream, so only ones matching this StreamId are
    /// applied.
    /// </summary>
    private void PanZoomTransformationsService_StreamPanZoomTransformationUpdated(object? sender, StreamPanZoomTransformationUpdatedEventsArgs e)
    {
        if (e.StreamPanZoomTransformation.StreamId == StreamId)
        {
            UpdateZoomFactorWithSynchronizedValue();
        }
    }

    private void HandleIsCallContainerReadyChanged()
    {
        UpdateZoomFactorWithSynchronizedValue();
    }

    private async Task SetSynchronizedStreamPanZoomTransformationAsync()
    {
        if (_streamPanZoomService.IsCallContainerReady)
        {
            // Only the scale is shared: pan offsets are always sent as 0, 0, and the current user
            // is recorded as the one who made the change.
            StreamPanZoomTransformation streamPanZoomTransformation = new(StreamId, _streamOwnerParticipantId, _callService.UserId, new PanZoomTransformation(ZoomFactor, 0, 0));
            await _streamPanZoomService.SetStreamPanZoomTransformationAsync(streamPanZoomTransformation);
        }
    }

    private void UpdateZoomFactorWithSynchronizedValue()
    {
        if (_streamPanZoomService.IsCallContainerReady)
        {
            StreamPanZoomTransformation? stpz = _streamPanZoomService.GetStreamPanZoomTransformation(StreamId);
            // Equal scales are skipped, so a value this instance pushed does not raise
            // PanZoomUpdated a second time when it comes back.
            if (stpz != null && stpz.PanZoomTransformation.Scale != ZoomFactor)
            {
                ZoomFactor = stpz.PanZoomTransformation.Scale;
                PanZoomUpdated?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
