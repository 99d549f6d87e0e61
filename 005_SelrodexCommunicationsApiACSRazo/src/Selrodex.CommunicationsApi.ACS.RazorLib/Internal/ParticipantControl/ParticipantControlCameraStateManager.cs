/*
 * Tracks whether each call participant's camera is on and exchanges that state with the other
 * participants as JSON messages on a single data channel id. Local state is kept in the same
 * dictionary as remote state, under the local user id. It is rebuilt and sent out when the call
 * connects, when local video streams change, or when a remote request to change the request state
 * is accepted. Incoming request messages are answered with the local state, sent only to the
 * asker, and incoming update messages overwrite that sender's entry. A single-slot semaphore
 * guards the dictionary and each send, so every method releases it before sending, because the
 * send acquires it again.
 */
using System.Text.Json;
using CommunityToolkit.Diagnostics;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;
using Microsoft.Extensions.Logging;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.StateMessages;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl;

internal class ParticipantControlCameraStateManager : BaseParticipantControlStateManager
{
    /// <summary>
    /// Incoming messages are registered and outgoing messages are sent on this id, so only messages
    /// carrying it reach DataChannel_MessageReady.
    /// </summary>
    private const int CameraStateManagerChannelId = 1103;
    private readonly ILogger _logger = Logging.LoggerFactory.CreateLogger<ParticipantControlCameraStateManager>();
    private readonly RemoteParticipantControl _remoteParticipantControl;
    private readonly Call _call;
    private readonly IDataChannel _dataChannel;
    private readonly string _localParticipantId;
    private bool _disposed;
    public IReadOnlyList<ParticipantControlEnabledState> CameraEnabledStates
    {
        get
        {
            // Copies the values into a new list on each read, so the caller gets a snapshot that
            // later changes to the dictionary do not alter.
            return _cameraEnabledStates.Values.ToList().AsReadOnly();
        }
    }
    /// <summary>
    /// Keyed by participant id string. It holds the local entry plus one entry per remote
    /// participant that has sent an update, and entries are removed when that participant leaves
    /// the call.
    /// </summary>
    private readonly Dictionary<string, ParticipantControlEnabledState> _cameraEnabledStates = new();
    /// <summary>
    /// Pending camera request for the local user; set by accepted remote requests and reset to Idle
    /// whenever local video streams change.
    /// </summary>
    public ParticipantControlEnabledRequestState LocalCameraEnabledRequestState { get; private set; }
    /// <summary>
    /// True when the call has at least one stream flagged as a local video stream; gives false
    /// instead of throwing if the call or its stream list is null.
    /// </summary>
    internal bool LocalVideoStreamActive => _call?.LocalVideoStreams?.FirstOrDefault(x => x.IsLocalVideoStream) != null;
    /// <summary>
    /// A count of one makes this a mutex that can be held across awaits; it is not reentrant, so
    /// code holding it must not call a method that waits on it again.
    /// </summary>
    private readonly SemaphoreSlim _objLock = new(1, 1);

    /// <summary>
    /// Reads the local user id once and subscribes to three call events and one data channel
    /// handler; Dispose removes the same four subscriptions.
    /// </summary>
    public ParticipantControlCameraStateManager(RemoteParticipantControl remoteParticipantControl, Call call)
    {
        _remoteParticipantControl = remoteParticipantControl;

        _call = call;
        _dataChannel = _call.DataChannel;
        _localParticipantId = _call.UserId.Id;

        _call.RemoteParticipantsUpdated += Call_RemoteParticipantsUpdated;
        _call.StateChanged += Call_StateChanged;
        _call.LocalVideoStreamsUpdated += Call_LocalVideoStreamsUpdated;
        _dataChannel.RegisterMessageReadyEventHandlerForChannelId(CameraStateManagerChannelId, DataChannel_MessageReady);
    }

    protected override void Dispose(bool disposing)
    {
        // The _disposed flag makes repeated calls do nothing, and handlers are detached only when
        // disposing is true.
        if (!_disposed)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                _call.RemoteParticipantsUpdated -= Call_RemoteParticipantsUpdated;
                _call.StateChanged -= Call_StateChanged;
                _call.LocalVideoStreamsUpdated -= Call_LocalVideoStreamsUpdated;
                _dataChannel.UnregisterMessageReadyEventHandlerForChannelId(CameraStateManagerChannelId, DataChannel_MessageReady);
            }

            _disposed = true;
        }
    }

    /// <summary>
    /// Accepts a new state only if it differs from the current one and fits the camera: Idle
    /// always, EnableRequested only while no local video stream exists, DisableRequested only while
    /// one does. For example, with the camera off and state Idle, EnableRequested is stored and
    /// true is returned; with the camera on, nothing changes and false is returned with no event or
    /// message.
    /// </summary>
    internal async Task<bool> RemoteRequestUpdateParticipantControlEnabledRequestStateAsync(ParticipantControlEnabledRequestState newLocalCameraEnabledRequestState)
    {
        var stateUpdated = false;
        ParticipantControlEnabledState localCameraEnabledState = default;
        try
        {
            await _objLock.WaitAsync();
            if (LocalCameraEnabledRequestState != newLocalCameraEnabledRequestState)
            {
                if (newLocalCameraEnabledRequestState == ParticipantControlEnabledRequestState.Idle)
                {
                    LocalCameraEnabledRequestState = newLocalCameraEnabledRequestState;
                    stateUpdated = true;
                }
                else if (newLocalCameraEnabledRequestState == ParticipantControlEnabledRequestState.EnableRequested && !LocalVideoStreamActive)
                {
                    LocalCameraEnabledRequestState = newLocalCameraEnabledRequestState;
                    stateUpdated = true;
                }
                else if (newLocalCameraEnabledRequestState == ParticipantControlEnabledRequestState.DisableRequested && LocalVideoStreamActive)
                {
                    LocalCameraEnabledRequestState = newLocalCameraEnabledRequestState;
                    stateUpdated = true;
                }
            }

            if (stateUpdated)
            {
                // The stored entry pairs the new request state with the current stream status.
                localCameraEnabledState = new ParticipantControlEnabledState(_localParticipantId, newLocalCameraEnabledRequestState, LocalVideoStreamActive, true);
                _cameraEnabledStates[_localParticipantId] = localCameraEnabledState;
            }
        }
        finally
        {
            _objLock.Release();
        }

        // Runs after the release because the send takes the lock itself; the event is raised
        // before the message goes out with a null recipient list.
        if (stateUpdated)
        {
            _remoteParticipantControl.InvokeCameraEnabledStatesUpdatedEvent();
            await SendParticipantControlEnabledStateUpdateMessageAsync(default, localCameraEnabledState);
        }
        return stateUpdated;
    }

    /// <summary>
    /// Finds remote participants of the communication user kind that have no entry yet and asks
    /// only those for their state; if all are known, nothing is sent.
    /// </summary>
    protected override async Task SynchronizeStateAsync()
    {
        var usersToRequest = new List<CommunicationIdentifier>();
        try
        {
            await _objLock.WaitAsync();
            foreach (var communicationIdentifierString in _call.RemoteParticipants.Values
                                                              .Where(x => x.Kind.Equals(CommunicationIdentifierKind.CommunicationUser))
                                                              .Select(x => x.Id)
                                                              .ToList())
            {
                if (!_cameraEnabledStates.ContainsKey(communicationIdentifierString))
                {
                    // Ids are parsed back into identifiers because the data channel takes
                    // identifiers as recipients.
                    usersToRequest.Add(CommunicationIdentifier.Parse(communicationIdentifierString));
                }
            }
        }
        catch (ArgumentNullException ex)
        {
            _logger.LogError(ex, "Exception in SynchronizeStateAsync");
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

    /// <summary>
    /// Only prunes: entries whose ids are no longer among the remote participants are removed, but
    /// the local entry is kept. New participants are not added here; they appear once their update
    /// message arrives. The event fires only when something was removed.
    /// </summary>
    private async void Call_RemoteParticipantsUpdated(object? sender, RemoteParticipantsUpdatedEventArgs e)
    {
        var changes = false;
        try
        {
            await _objLock.WaitAsync();
            var remoteParticipantIds = _call.RemoteParticipants.Keys.ToList();
            // Iterates over a copied key list because removing from the dictionary while
            // enumerating its live keys would throw.
            var cameraEnabledStatesIds = _cameraEnabledStates.Keys.ToList();
            foreach (var participantId in cameraEnabledStatesIds)
            {
                if (participantId != _localParticipantId && !remoteParticipantIds.Contains(participantId))
                {
                    _cameraEnabledStates.Remove(participantId);
                    changes = true;
                }
            }
        }
        catch (ArgumentNullException ex)
        {
            _logger.LogError(ex, "Exception in Call_RemoteParticipantsUpdated");
        }
        finally
        {
            _objLock.Release();
        }

        if (changes)
        {
            _remoteParticipantControl.InvokeCameraEnabledStatesUpdatedEvent();
        }
    }

    /// <summary>
    /// On connect, first sends a request with a null recipient list, then stores and sends the
    /// local state, and raises the event only after sending. Other call states are ignored.
    /// </summary>
    private async void Call_StateChanged(object? sender, CallStateChangedEventArgs e)
    {
        if (e.State == CallState.Connected)
        {
            await SendParticipantControlEnabledStateRequestMessageAsync(null);
            ParticipantControlEnabledState localCameraEnabledState;
            try
            {
                await _objLock.WaitAsync();
                localCameraEnabledState = GetLocalCameraEnabledState();
                _cameraEnabledStates[_localParticipantId] = localCameraEnabledState;
            }
            finally
            {
                _objLock.Release();
            }
            await SendParticipantControlEnabledStateUpdateMessageAsync(default, localCameraEnabledState);
            _remoteParticipantControl.InvokeCameraEnabledStatesUpdatedEvent();
        }
    }

    /// <summary>
    /// Any change to local streams ends a pending request: the request state goes back to Idle, and
    /// the freshly computed local state is stored, announced and sent.
    /// </summary>
    private async void Call_LocalVideoStreamsUpdated(object? sender, LocalVideoStreamsUpdatedEventArgs e)
    {
        var stateUpdated = false;
        ParticipantControlEnabledState participantControlEnabledState = default;
        try
        {
            await _objLock.WaitAsync();
            LocalCameraEnabledRequestState = ParticipantControlEnabledRequestState.Idle;
            participantControlEnabledState = GetLocalCameraEnabledState();
            _cameraEnabledStates[_localParticipantId] = participantControlEnabledState;
            stateUpdated = true;
        }
        catch (ArgumentNullException ex)
        {
            _logger.LogError(ex, "Exception in Call_LocalVideoStreamsUpdated");
        }
        finally
        {
            _objLock.Release();
        }

        if (stateUpdated)
        {
            _remoteParticipantControl.InvokeCameraEnabledStatesUpdatedEvent();
            await SendParticipantControlEnabledStateUpdateMessageAsync(default, participantControlEnabledState);
        }
    }

    /// <summary>
    /// An async void handler has no caller to observe failures, so every exception, malformed JSON
    /// included, is caught and logged here. Message types other than the two camera types are
    /// ignored, and a message without Data does nothing.
    /// </summary>
    private async void DataChannel_MessageReady(object? sender, DataChannelMessageReadyEventArgs e)
    {
        try
        {
            var dataChannelMessage = JsonSerializer.Deserialize<DataChannelMessage>(e.Message);
            switch (dataChannelMessage.Type)
            {
                case MessageType.CameraStateRequest:
                    var participantControlEnabledStateRequestMessage = dataChannelMessage.Data.HasValue ? JsonSerializer.Deserialize<ParticipantControlEnabledStateRequestMessage>(dataChannelMessage.Data.Value) : default(ParticipantControlEnabledStateRequestMessage?);
                    if (participantControlEnabledStateRequestMessage.HasValue)
                    {
                        await HandleParticipantControlEnabledStateRequestMessageAsync(participantControlEnabledStateRequestMessage.Value);
                    }
                    break;
                case MessageType.CameraStateUpdate:
                    var participantControlEnabledStateUpdateMessage = dataChannelMessage.Data.HasValue ? JsonSerializer.Deserialize<ParticipantControlEnabledStateUpdateMessage>(dataChannelMessage.Data.Value) : default(ParticipantControlEnabledStateUpdateMessage?);
                    if (participantControlEnabledStateUpdateMessage.HasValue)
                    {
                        await HandleParticipantControlEnabledStateUpdateMessageAsync(participantControlEnabledStateUpdateMessage.Value);
                    }
                    break;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Exception in {nameof(DataChannel_MessageReady)}");
        }
    }

    /// <summary>
    /// Replies only to the asking participant with the local state; requests with a blank or
    /// whitespace ParticipantId are dropped. The lock covers only reading the state and is released
    /// before the send acquires it.
    /// </summary>
    private async Task HandleParticipantControlEnabledStateRequestMessageAsync(ParticipantControlEnabledStateRequestMessage participantControlEnabledStateRequestMessage)
    {
        if (!string.IsNullOrWhiteSpace(participantControlEnabledStateRequestMessage.ParticipantId))
        {
            ParticipantControlEnabledState participantControlEnabledState;
            try
            {
                await _objLock.WaitAsync();
                participantControlEnabledState = GetLocalCameraEnabledState();
            }
            finally
            {
                _objLock.Release();
            }

            await SendParticipantControlEnabledStateUpdateMessageAsync(new[] { CommunicationIdentifier.Parse(participantControlEnabledStateRequestMessage.ParticipantId) }, participantControlEnabledState);
        }
    }

    /// <summary>
    /// Overwrites the sender's entry with the received state, keyed by the message's ParticipantId.
    /// A null id makes the dictionary throw ArgumentNullException, which is logged. The event is
    /// raised in either case, even if the stored value did not change.
    /// </summary>
    private async Task HandleParticipantControlEnabledStateUpdateMessageAsync(ParticipantControlEnabledStateUpdateMessage participantControlEnabledStateUpdateMessage)
    {
        try
        {
            await _objLock.WaitAsync();
            _cameraEnabledStates[participantControlEnabledStateUpdateMessage.ParticipantId] = participantControlEnabledStateUpdateMessage.ParticipantControlEnabledState;
        }
        catch (ArgumentNullException ex)
        {
            _logger.LogError(ex, "Exception in HandleParticipantControlEnabledStateUpdateMessageAsync");
        }
        finally
        {
            _objLock.Release();
        }
        _remoteParticipantControl.InvokeCameraEnabledStatesUpdatedEvent();
    }

    /// <summary>
    /// Builds the local entry from the current request state and stream status; every caller
    /// invokes it while holding the lock.
    /// </summary>
    private ParticipantControlEnabledState GetLocalCameraEnabledState()
    {
        return new ParticipantControlEnabledState(_localParticipantId, LocalCameraEnabledRequestState, LocalVideoStreamActive, true);
    }

    private async Task SendParticipantControlEnabledStateUpdateMessageAsync(CommunicationIdentifier[] userIds, ParticipantControlEnabledState participantControlEnabledState)
    {
        // The payload is serialized to a JSON element inside a typed DataChannelMessage, so the
        // receiver reads Type first and then decodes Data into the matching message.
        var data = JsonSerializer.SerializeToElement(new ParticipantControlEnabledStateUpdateMessage(_localParticipantId, participantControlEnabledState));
        var participantControlEnabledStateMessage = new DataChannelMessage(MessageType.CameraStateUpdate, data);
        await SendParticipantControlEnabledStateMessageAsync(userIds, participantControlEnabledStateMessage);
    }

    private async Task SendParticipantControlEnabledStateRequestMessageAsync(CommunicationIdentifier[] userIds)
    {
        var data = JsonSerializer.SerializeToElement(new ParticipantControlEnabledStateRequestMessage(_localParticipantId));
        var participantControlEnabledStateMessage = new DataChannelMessage(MessageType.CameraStateRequest, data);
        await SendParticipantControlEnabledStateMessageAsync(userIds, participantControlEnabledStateMessage);
    }

    /// <summary>
    /// Setting the channel's participants and sending the message happen under one lock, so another
    /// send cannot change the recipient list between the two calls.
    /// </summary>
    private async Task SendParticipantControlEnabledStateMessageAsync(CommunicationIdentifier[] userIds, DataChannelMessage message)
    {
        try
        {
            await _objLock.WaitAsync();
            await _dataChannel.SetParticipantsAsync(CameraStateManagerChannelId, userIds);
            await _dataChannel.SendMessageAsync(CameraStateManagerChannelId, JsonSerializer.Serialize(message));
        }
        finally
        {
            _objLock.Release();
        }
    }
}
