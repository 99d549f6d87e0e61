using CommunityToolkit.Diagnostics;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.StateMessages;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl;

/// <summary>
/// Class ParticipantControlFlashlightStateManager.
/// Implements the <see cref="BaseParticipantControlStateManager" />
/// Implements the <see cref="IDisposable" />
/// </summary>
/// <seealso cref="BaseParticipantControlStateManager" />
/// <seealso cref="IDisposable" />
internal class ParticipantControlFlashlightStateManager : BaseParticipantControlStateManager, IDisposable
{
    #region Constants

    /// <summary>
    /// The data channel channel identifier
    /// </summary>
    private const int FlashlightDataChannelId = 1104;

    #endregion

    #region Readonly Fields

    /// <summary>
    /// The logger
    /// </summary>
    private readonly ILogger _logger;

    /// <summary>
    /// The remote participant control
    /// </summary>
    private readonly RemoteParticipantControl _remoteParticipantControl;

    /// <summary>
    /// The call
    /// </summary>
    private readonly Call _call;

    /// <summary>
    /// The data channel
    /// </summary>
    private readonly IDataChannel _dataChannel;

    /// <summary>
    /// The local participant identifier
    /// </summary>
    private readonly string _localParticipantId;

    /// <summary>
    /// The flashlight enabled states
    /// </summary>
    private readonly Dictionary<string, ParticipantControlEnabledState> _flashlightEnabledStates = [];

    /// <summary>
    /// The object lock
    /// </summary>
    private readonly SemaphoreSlim _objLock = new(1, 1);

    #endregion

    #region Private Fields

    /// <summary>
    /// The local video stream
    /// </summary>
    private ILocalVideoStream _localVideoStream = null!;

    /// <summary>
    /// The disposed
    /// </summary>
    private bool _disposed = false;

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets a read-only list of flashlight enabled states for participants.
    /// </summary>
    /// <value>
    /// The flashlight enabled states.
    /// </value>
    public IReadOnlyList<ParticipantControlEnabledState> FlashlightEnabledStates => _flashlightEnabledStates.Values.ToList().AsReadOnly();

    /// <summary>
    /// Gets a value indicating whether the local flashlight is enabled.
    /// </summary>
    /// <value>
    /// <c>true</c> if the local flashlight is enabled; otherwise, <c>false</c>.
    /// </value>
    public bool IsFlashlightEnabled => _localVideoStream is not null && _localVideoStream.IsFlashlightEnabled;

    /// <summary>
    /// Gets a value indicating whether the local flashlight is supported.
    /// </summary>
    /// <value>
    /// <c>true</c> if the local flashlight is supported; otherwise, <c>false</c>.
    /// </value>
    public bool IsFlashlightSupported => _localVideoStream is not null && _localVideoStream.IsFlashlightSupported;

    /// <summary>
    /// Gets the local flashlight enabled request state.
    /// </summary>
    /// <value>
    /// The local flashlight enabled request state.
    /// </value>
    public ParticipantControlEnabledRequestState LocalFlashlightEnabledRequestState { get; private set; }

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="ParticipantControlFlashlightStateManager"/> class.
    /// </summary>
    /// <param name="remoteParticipantControl">The remote participant control.</param>
    /// <param name="call">The call.</param>
    public ParticipantControlFlashlightStateManager(RemoteParticipantControl remoteParticipantControl, Call call)
    {
        _logger = Logging.LoggerFactory.CreateLogger<ParticipantControlFlashlightStateManager>();

        _remoteParticipantControl = remoteParticipantControl;
        _call = call;

        _dataChannel = _call.DataChannel;
        _localParticipantId = _call.UserId.Id;

        _call.RemoteParticipantsUpdated += Call_RemoteParticipantsUpdated;
        _call.StateChanged += Call_StateChanged;
        _call.LocalVideoStreamsUpdated += Call_LocalVideoStreamsUpdated;
        _dataChannel.RegisterMessageReadyEventHandlerForChannelId(FlashlightDataChannelId, DataChannel_MessageReady);
    }

    #endregion

    #region Dispose Methods

    /// <summary>
    /// Releases the unmanaged resources used by this instance and optionally disposes of any managed resources.
    /// </summary>
    /// <param name="disposing">if set to <c>true</c> [disposing].</param>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                _call.RemoteParticipantsUpdated -= Call_RemoteParticipantsUpdated;
                _call.StateChanged -= Call_StateChanged;
                _call.LocalVideoStreamsUpdated -= Call_LocalVideoStreamsUpdated;
                _dataChannel.UnregisterMessageReadyEventHandlerForChannelId(FlashlightDataChannelId, DataChannel_MessageReady);

                // for safety 
                if (_localVideoStream is not null)
                {
                    _localVideoStream.FlashlightEnabledChanged -= LocalVideoStream_FlashlightEnabledChanged;
                    _localVideoStream.FlashlightSupportedChanged -= LocalVideoStream_FlashlightSupportedChanged;
                    _localVideoStream.VideoSourceChanged -= LocalVideoStream_VideoSourceChanged;
                    _localVideoStream = null!;
                }
            }

            _disposed = true;
        }
    }

    #endregion

    #region Internal Methods

    /// <summary>
    /// Remotes the request update participant control enabled request state asynchronous.
    /// </summary>
    /// <param name="newLocalFlashlightEnabledRequestState">The new local flashlight enabled request state.</param>
    /// <returns>System.Boolean.</returns>
    internal async Task<bool> RemoteRequestUpdateParticipantControlEnabledRequestStateAsync(ParticipantControlEnabledRequestState newLocalFlashlightEnabledRequestState)
    {
        ParticipantControlEnabledState localFlashlightEnabledState = new();
        var stateUpdated = false;

        try
        {
            await _objLock.WaitAsync();

            if (LocalFlashlightEnabledRequestState != newLocalFlashlightEnabledRequestState)
            {
                if (newLocalFlashlightEnabledRequestState == ParticipantControlEnabledRequestState.Idle)
                {
                    LocalFlashlightEnabledRequestState = newLocalFlashlightEnabledRequestState;
                    stateUpdated = true;
                }
                else if (newLocalFlashlightEnabledRequestState == ParticipantControlEnabledRequestState.EnableRequested && !IsFlashlightEnabled && IsFlashlightSupported)
                {
                    LocalFlashlightEnabledRequestState = newLocalFlashlightEnabledRequestState;
                    stateUpdated = true;
                }
                else if (newLocalFlashlightEnabledRequestState == ParticipantControlEnabledRequestState.DisableRequested && IsFlashlightEnabled && IsFlashlightSupported)
                {
                    LocalFlashlightEnabledRequestState = newLocalFlashlightEnabledRequestState;
                    stateUpdated = true;
                }
            }

            if (stateUpdated)
            {
                localFlashlightEnabledState = new ParticipantControlEnabledState(_localParticipantId, LocalFlashlightEnabledRequestState, IsFlashlightEnabled, IsFlashlightSupported);
                _flashlightEnabledStates[_localParticipantId] = localFlashlightEnabledState;
            }
        }
        finally
        {
            _objLock.Release();
        }

        if (stateUpdated)
        {
            _remoteParticipantControl.InvokeFlashlightEnabledStatesUpdatedEvent();

            // Let other participants know that the local flashlight state has changed
            await SendParticipantControlEnabledStateUpdateMessageAsync(null, localFlashlightEnabledState);
        }

        return stateUpdated;
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Called to try to get other participants on the call to share their flashlight enabled state and requested state.
    /// </summary>
    protected override async Task SynchronizeStateAsync()
    {
        List<CommunicationIdentifier> usersToRequest = new();

        try
        {
            await _objLock.WaitAsync();
            foreach (var userId in _call.RemoteParticipants.Values.Where(x => x.Kind == CommunicationIdentifierKind.CommunicationUser).Select(x => x.Id).ToList())
            {
                if (!_flashlightEnabledStates.ContainsKey(userId))
                {
                    usersToRequest.Add(CommunicationIdentifier.Parse(userId));
                }
            }
        }
        catch (ArgumentNullException ex)
        {
            _logger.LogError(ex, "Exception in " + nameof(SynchronizeStateAsync));
        }
        finally
        {
            _objLock.Release();
        }

        if (usersToRequest.Count > 0)
        {
            await SendParticipantControlEnabledStateRequestMessageAsync(usersToRequest.ToArray());
        }
    }

    #endregion

    #region Private Methods - Event Handlers

    /// <summary>
    /// Handles the RemoteParticipantsUpdated event of the Call control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RemoteParticipantsUpdatedEventArgs"/> instance containing the event data.</param>
    private async void Call_RemoteParticipantsUpdated(object? sender, RemoteParticipantsUpdatedEventArgs e)
    {
        var changes = false;

        try
        {
            await _objLock.WaitAsync();
            var remoteParticipantsIds = _call.RemoteParticipants.Keys.ToList();
            foreach (var userId in _flashlightEnabledStates.Keys.ToList())
            {
                if (userId != _localParticipantId && !remoteParticipantsIds.Contains(userId))
                {
                    _flashlightEnabledStates.Remove(userId);
                    changes = true;
                }
            }
        }
        catch (ArgumentNullException ex)
        {
            _logger.LogError(ex, "Exception in " + nameof(Call_RemoteParticipantsUpdated));
        }
        finally
        {
            _objLock.Release();
        }

        if (changes)
        {
            _remoteParticipantControl.InvokeFlashlightEnabledStatesUpdatedEvent();
        }
    }

    /// <summary>
    /// Handles the StateChanged event of the Call control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="CallStateChangedEventArgs"/> instance containing the event data.</param>
    private async void Call_StateChanged(object? sender, CallStateChangedEventArgs e)
    {
        if (e.State == CallState.Connected)
        {
            if (_localVideoStream is not null)
            {
                _localVideoStream.FlashlightEnabledChanged -= LocalVideoStream_FlashlightEnabledChanged;
                _localVideoStream.FlashlightSupportedChanged -= LocalVideoStream_FlashlightSupportedChanged;
                _localVideoStream.VideoSourceChanged -= LocalVideoStream_VideoSourceChanged;
                _localVideoStream = null!;
            }

            _localVideoStream = _call.LocalVideoStreams.FirstOrDefault(x => x.IsLocalVideoStream)!;

            if (_localVideoStream is not null)
            {
                _localVideoStream.FlashlightEnabledChanged += LocalVideoStream_FlashlightEnabledChanged;
                _localVideoStream.FlashlightSupportedChanged += LocalVideoStream_FlashlightSupportedChanged;
                _localVideoStream.VideoSourceChanged += LocalVideoStream_VideoSourceChanged;
            }

            await SendParticipantControlEnabledStateRequestMessageAsync(null);

            ParticipantControlEnabledState localFlashlightEnabledState;

            try
            {
                await _objLock.WaitAsync();
                localFlashlightEnabledState = GetLocalFlashlightControlEnabledState();
                _flashlightEnabledStates[_localParticipantId] = localFlashlightEnabledState;
            }
            finally
            {
                _objLock.Release();
            }

            await SendParticipantControlEnabledStateUpdateMessageAsync(null, localFlashlightEnabledState);
            _remoteParticipantControl.InvokeFlashlightEnabledStatesUpdatedEvent();
        }
    }

    /// <summary>
    /// Handles the LocalVideoStreamsUpdated event of the Call control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="LocalVideoStreamsUpdatedEventArgs"/> instance containing the event data.</param>
    private async void Call_LocalVideoStreamsUpdated(object? sender, LocalVideoStreamsUpdatedEventArgs e)
    {
        if (_localVideoStream is not null)
        {
            _localVideoStream.FlashlightEnabledChanged -= LocalVideoStream_FlashlightEnabledChanged;
            _localVideoStream.FlashlightSupportedChanged -= LocalVideoStream_FlashlightSupportedChanged;
            _localVideoStream.VideoSourceChanged -= LocalVideoStream_VideoSourceChanged;
            _localVideoStream = null!;
        }

        _localVideoStream = _call?.LocalVideoStreams.FirstOrDefault(x => x.IsLocalVideoStream)!;

        if (_localVideoStream is not null)
        {
            _localVideoStream.FlashlightEnabledChanged += LocalVideoStream_FlashlightEnabledChanged;
            _localVideoStream.FlashlightSupportedChanged += LocalVideoStream_FlashlightSupportedChanged;
            _localVideoStream.VideoSourceChanged += LocalVideoStream_VideoSourceChanged;
        }

        await UpdateFlashlightEnabledStates();
    }


    /// <summary>
    /// Handles the FlashlightEnabledChanged event of the LocalVideoStream control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private async void LocalVideoStream_FlashlightEnabledChanged(object? sender, EventArgs e)
    {
        await UpdateFlashlightEnabledStates();
    }

    /// <summary>
    /// Handles the FlashlightSupportedChanged event of the LocalVideoStream control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private async void LocalVideoStream_FlashlightSupportedChanged(object? sender, EventArgs e)
    {
        await UpdateFlashlightEnabledStates();
    }

    /// <summary>
    /// Handles the VideoSourceChanged event of the LocalVideoStream control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private async void LocalVideoStream_VideoSourceChanged(object? sender, EventArgs e)
    {
        await UpdateFlashlightEnabledStates();
    }

    /// <summary>
    /// Handles the MessageReady event of the DataChannel control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="DataChannelMessageReadyEventArgs"/> instance containing the event data.</param>
    private async void DataChannel_MessageReady(object? sender, DataChannelMessageReadyEventArgs e)
    {
        try
        {
            var msg = JsonSerializer.Deserialize<DataChannelMessage>(e.Message);
            switch (msg!.Type)
            {
                case MessageType.FlashlightStateRequest:
                    var participantControlEnabledStateRequestMessage = msg.Data is null ? (ParticipantControlEnabledStateRequestMessage?)null : JsonSerializer.Deserialize<ParticipantControlEnabledStateRequestMessage>(msg.Data.Value);
                    if (participantControlEnabledStateRequestMessage.HasValue)
                    {
                        await HandleParticipantControlEnabledStateRequestMessageAsync(participantControlEnabledStateRequestMessage.Value);
                    }
                    break;
                case MessageType.FlashlightStateUpdate:
                    var participantControlEnabledStateUpdateMessage = msg.Data is null ? (ParticipantControlEnabledStateUpdateMessage?)null : JsonSerializer.Deserialize<ParticipantControlEnabledStateUpdateMessage>(msg.Data.Value);
                    if (participantControlEnabledStateUpdateMessage.HasValue)
                    {
                        await HandleParticipantControlEnabledStateUpdateMessageAsync(participantControlEnabledStateUpdateMessage.Value);
                    }
                    break;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception in " + nameof(DataChannel_MessageReady));
        }
    }

    #endregion

    #region Private Methods - Message Handlers

    /// <summary>
    /// Handles flashlight state request message.
    /// </summary>
    /// <param name="participantControlEnabledStateRequestMessage">The participant control enabled state request message.</param>
    private async Task HandleParticipantControlEnabledStateRequestMessageAsync(ParticipantControlEnabledStateRequestMessage participantControlEnabledStateRequestMessage)
    {
        // send local flashlight state to requesting participant
        if (!String.IsNullOrWhiteSpace(participantControlEnabledStateRequestMessage.ParticipantId))
        {
            ParticipantControlEnabledState localFlashlightEnabledState;

            try
            {
                await _objLock.WaitAsync();
                localFlashlightEnabledState = GetLocalFlashlightControlEnabledState();
            }
            finally
            {
                _objLock.Release();
            }

            await SendParticipantControlEnabledStateUpdateMessageAsync([CommunicationIdentifier.Parse(participantControlEnabledStateRequestMessage.ParticipantId)], localFlashlightEnabledState);
        }
    }

    /// <summary>
    /// Handles flashlight state update message.
    /// </summary>
    /// <param name="participantControlEnabledStateUpdateMessage">The participant control enabled state update message.</param>
    private async Task HandleParticipantControlEnabledStateUpdateMessageAsync(ParticipantControlEnabledStateUpdateMessage participantControlEnabledStateUpdateMessage)
    {
        try
        {
            await _objLock.WaitAsync();
            _flashlightEnabledStates[participantControlEnabledStateUpdateMessage.ParticipantId] = participantControlEnabledStateUpdateMessage.ParticipantControlEnabledState;
        }
        catch (ArgumentNullException ex)
        {
            _logger.LogError(ex, "Exception in " + nameof(HandleParticipantControlEnabledStateUpdateMessageAsync));
        }
        finally
        {
            _objLock.Release();
        }

        _remoteParticipantControl.InvokeFlashlightEnabledStatesUpdatedEvent();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Gets the local flashlight control enabled state.
    /// </summary>
    private ParticipantControlEnabledState GetLocalFlashlightControlEnabledState()
    {
        return new ParticipantControlEnabledState(_localParticipantId, LocalFlashlightEnabledRequestState, IsFlashlightEnabled, IsFlashlightSupported);
    }

    /// <summary>
    /// Resets the local request state, records the current local flashlight state, raises the states updated event and sends the state to the other participants.
    /// </summary>
    private async Task UpdateFlashlightEnabledStates()
    {
        ParticipantControlEnabledState participantControlEnabledState = new();
        var stateUpdated = false;

        try
        {
            await _objLock.WaitAsync();

            LocalFlashlightEnabledRequestState = ParticipantControlEnabledRequestState.Idle;
            participantControlEnabledState = GetLocalFlashlightControlEnabledState();

            _flashlightEnabledStates[_localParticipantId] = participantControlEnabledState;
            stateUpdated = true;
        }
        catch (ArgumentNullException ex)
        {
            _logger.LogError(ex, "Exception in " + nameof(UpdateFlashlightEnabledStates));
        }
        finally
        {
            _objLock.Release();
        }

        if (stateUpdated)
        {
            _remoteParticipantControl.InvokeFlashlightEnabledStatesUpdatedEvent();

            // Let other participants know that the local flashlight state has changed
            await SendParticipantControlEnabledStateUpdateMessageAsync(null, participantControlEnabledState);
        }
    }

    /// <summary>
    /// Sends a flashlight state update message.
    /// </summary>
    /// <param name="userIds">The user ids.</param>
    /// <param name="participantControlEnabledState">State of the participant control enabled.</param>
    private async Task SendParticipantControlEnabledStateUpdateMessageAsync(CommunicationIdentifier[]? userIds, ParticipantControlEnabledState participantControlEnabledState)
    {
        var participantControlEnabledStateUpdateMessageData = JsonSerializer.SerializeToElement(new ParticipantControlEnabledStateUpdateMessage(_localParticipantId, participantControlEnabledState));
        var dataChannelMessage = new DataChannelMessage(MessageType.FlashlightStateUpdate, participantControlEnabledStateUpdateMessageData);
        await SendParticipantControlEnabledStateMessageAsync(userIds, dataChannelMessage);
    }

    /// <summary>
    /// Sends a flashlight state request message.
    /// </summary>
    private async Task SendParticipantControlEnabledStateRequestMessageAsync(CommunicationIdentifier[]? userIds)
    {
        var participantControlEnabledStateRequestMessageData = JsonSerializer.SerializeToElement(new ParticipantControlEnabledStateRequestMessage(_localParticipantId));
        var dataChannelMessage = new DataChannelMessage(MessageType.FlashlightStateRequest, participantControlEnabledStateRequestMessageData);
        await SendParticipantControlEnabledStateMessageAsync(userIds, dataChannelMessage);
    }

    private async Task SendParticipantControlEnabledStateMessageAsync(CommunicationIdentifier[]? userIds, DataChannelMessage message)
    {
        try
        {
            await _objLock.WaitAsync();
            await _dataChannel.SetParticipantsAsync(FlashlightDataChannelId, userIds);
            await _dataChannel.SendMessageAsync(FlashlightDataChannelId, JsonSerializer.Serialize(message));
        }
        finally
        {
            _objLock.Release();
        }
    }
    #endregion
}
