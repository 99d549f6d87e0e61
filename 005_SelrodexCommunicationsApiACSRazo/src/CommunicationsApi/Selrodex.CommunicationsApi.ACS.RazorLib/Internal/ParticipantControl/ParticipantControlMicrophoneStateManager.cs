/*
 * Tracks the microphone on/off and request state of every participant in a call and keeps them in
 * sync over a call data channel. Local changes arrive through mute, call-state and participant
 * events, and remote requests arrive through
 * RemoteRequestUpdateParticipantControlEnabledRequestStateAsync. Each of these updates the shared
 * dictionary under a single async lock, raises the owning control's states-updated event and sends
 * a JSON update message. Incoming channel messages either ask for the local state, which gets a
 * direct reply, or carry a peer's state, which is stored. Every send takes the same lock, so a
 * caller must release the lock before it sends.
 */
using Microsoft.Extensions.Logging;
using System.Text.Json;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.StateMessages;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl;

internal class ParticipantControlMicrophoneStateManager : BaseParticipantControlStateManager, IDisposable
{
    private readonly ILogger _logger = Logging.LoggerFactory.CreateLogger<ParticipantControlMicrophoneStateManager>();
    private readonly RemoteParticipantControl _remoteParticipantControl;
    private readonly Call _call;
    private readonly IDataChannel _dataChannel;
    private readonly string _localParticipantId;
    /// <summary>
    /// Keyed by participant id string. Holds the local participant's entry as well as remote ones.
    /// </summary>
    private readonly Dictionary<string, ParticipantControlEnabledState> _microphoneEnabledStates = new Dictionary<string, ParticipantControlEnabledState>();
    /// <summary>
    /// Async mutual exclusion for the dictionary and for channel sends. It is not reentrant: a
    /// method that awaits a send while holding it would deadlock, which is why every method
    /// releases it before sending.
    /// </summary>
    private readonly SemaphoreSlim _objLock = new SemaphoreSlim(1, 1);
    private bool _disposed;

    public IReadOnlyList<ParticipantControlEnabledState> MicrophoneEnabledStates
    {
        // Returns a new list of the current values, so later changes to the dictionary do not show
        // up in a list already handed out.
        get => _microphoneEnabledStates.Values.ToList().AsReadOnly();
    }

    public ParticipantControlEnabledRequestState LocalMicrophoneEnabledRequestState { get; private set; }

    /// <summary>
    /// Caches the data channel and the local user id, then subscribes to call events and registers
    /// for channel 1102. Dispose undoes all of these with the same channel id.
    /// </summary>
    public ParticipantControlMicrophoneStateManager(RemoteParticipantControl remoteParticipantControl, Call call)
    {
        _remoteParticipantControl = remoteParticipantControl;
        _call = call;
        _dataChannel = _call.DataChannel;
        _localParticipantId = _call.UserId.Id;
        _call.RemoteParticipantsUpdated += Call_RemoteParticipantsUpdated;
        _call.StateChanged += Call_StateChanged;
        _call.MutedChanged += Call_MutedChanged;
        _dataChannel.RegisterMessageReadyEventHandlerForChannelId(1102, DataChannel_MessageReady);
    }

    /// <summary>
    /// The _disposed flag makes repeat calls do nothing. Handlers are only detached when disposing
    /// is true.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                base.Dispose(disposing);
                _call.RemoteParticipantsUpdated -= Call_RemoteParticipantsUpdated;
                _call.StateChanged -= Call_StateChanged;
                _call.MutedChanged -= Call_MutedChanged;
                _dataChannel.UnregisterMessageReadyEventHandlerForChannelId(1102, DataChannel_MessageReady);
            }
            _disposed = true;
        }
    }

    /// <summary>
    /// Accepts a new request state only if it differs from the current one and fits the mute state.
    /// Idle is always accepted, EnableRequested only while muted, and DisableRequested only while
    /// unmuted. For example, when the call is muted and the state is Idle, EnableRequested returns
    /// true and stores an entry whose on-flag is false. A repeated or unfitting request returns
    /// false and sends nothing.
    /// </summary>
    internal async Task<bool> RemoteRequestUpdateParticipantControlEnabledRequestStateAsync(ParticipantControlEnabledRequestState newLocalMicrophoneEnabledRequestState)
    {
        ParticipantControlEnabledState localMicrophoneEnabledState = default;
        bool stateUpdated = false;
        try
        {
            await _objLock.WaitAsync();
            if (LocalMicrophoneEnabledRequestState != newLocalMicrophoneEnabledRequestState)
            {
                if (newLocalMicrophoneEnabledRequestState == ParticipantControlEnabledRequestState.Idle)
                {
                    LocalMicrophoneEnabledRequestState = newLocalMicrophoneEnabledRequestState;
                    stateUpdated = true;
                }
                else if (newLocalMicrophoneEnabledRequestState == ParticipantControlEnabledRequestState.EnableRequested && _call.IsMuted)
                {
                    LocalMicrophoneEnabledRequestState = newLocalMicrophoneEnabledRequestState;
                    stateUpdated = true;
                }
                else if (newLocalMicrophoneEnabledRequestState == ParticipantControlEnabledRequestState.DisableRequested && !_call.IsMuted)
                {
                    LocalMicrophoneEnabledRequestState = newLocalMicrophoneEnabledRequestState;
                    stateUpdated = true;
                }
            }

            if (stateUpdated)
            {
                localMicrophoneEnabledState = new ParticipantControlEnabledState(_localParticipantId, newLocalMicrophoneEnabledRequestState, !_call.IsMuted, true);
                _microphoneEnabledStates[_localParticipantId] = localMicrophoneEnabledState;
            }
        }
        finally
        {
            _objLock.Release();
        }
        // The event and the send run after the lock is released, because the send acquires the
        // lock itself.
        if (stateUpdated)
        {
            _remoteParticipantControl.InvokeMicrophoneEnabledStatesUpdatedEvent();
            await SendParticipantControlEnabledStateUpdateMessageAsync(null, localMicrophoneEnabledState);
        }
        return stateUpdated;
    }

    /// <summary>
    /// Finds communication-user participants that have no stored state yet and asks only those for
    /// it. For example, with remote users A and B and an entry only for A, a request goes to B
    /// alone. When every participant is already known, no message is sent.
    /// </summary>
    protected override async Task SynchronizeStateAsync()
    {
        var usersToRequest = new List<CommunicationIdentifier>();
        try
        {
            await _objLock.WaitAsync();
            foreach (var userId in _call.RemoteParticipants.Values.Where(x => x.Kind == CommunicationIdentifierKind.CommunicationUser).Select(x => x.Id).ToList())
            {
                if (!_microphoneEnabledStates.ContainsKey(userId))
                {
                    usersToRequest.Add(CommunicationIdentifier.Parse(userId));
                }
            }
        }
        catch (ArgumentNullException ex)
        {
            _logger.LogError(ex, $"Exception in {nameof(SynchronizeStateAsync)}");
        }
        finally
        {
            _objLock.Release();
        }
        if (usersToRequest.Count > 0)
            await SendParticipantControlEnabledStateRequestMessageAsync(usersToRequest.ToArray());
    }

    /// <summary>
    /// Removes stored entries for participants no longer in the call, keeping the local entry. The
    /// event is raised only if something was removed.
    /// </summary>
    private async void Call_RemoteParticipantsUpdated(object? sender, RemoteParticipantsUpdatedEventArgs e)
    {
        bool changes = false;
        try
        {
            await _objLock.WaitAsync();
            var currentRemoteParticipantsIds = _call.RemoteParticipants.Keys.ToList();
            foreach (var key in _microphoneEnabledStates.Keys.ToList())
            {
                if (key != _localParticipantId && !currentRemoteParticipantsIds.Contains(key))
                {
                    _microphoneEnabledStates.Remove(key);
                    changes = true;
                }
            }
        }
        catch (ArgumentNullException ex)
        {
            _logger.LogError(ex, $"Exception in {nameof(Call_RemoteParticipantsUpdated)}");
        }
        finally
        {
            _objLock.Release();
        }
        if (changes)
            _remoteParticipantControl.InvokeMicrophoneEnabledStatesUpdatedEvent();
    }

    /// <summary>
    /// Acts only on the Connected state. It first sends a state request with a null recipient list,
    /// then records the local state and sends it with a null recipient list as well. The request is
    /// sent before the lock is taken because sending acquires the lock.
    /// </summary>
    private async void Call_StateChanged(object? sender, CallStateChangedEventArgs e)
    {
        if (e.State == CallState.Connected)
        {
            await SendParticipantControlEnabledStateRequestMessageAsync(null);
            ParticipantControlEnabledState localMicrophoneEnabledState;
            try
            {
                await _objLock.WaitAsync();
                localMicrophoneEnabledState = GetLocalMicrophoneEnabledState();
                _microphoneEnabledStates[_localParticipantId] = localMicrophoneEnabledState;
            }
            finally
            {
                _objLock.Release();
            }
            await SendParticipantControlEnabledStateUpdateMessageAsync(null, localMicrophoneEnabledState);
            _remoteParticipantControl.InvokeMicrophoneEnabledStatesUpdatedEvent();
        }
    }

    /// <summary>
    /// Because the request state is reset before the snapshot is taken, the update that goes out
    /// reports Idle together with the new on-flag.
    /// </summary>
    private async void Call_MutedChanged(object? sender, CallMutedChangedEventArgs e)
    {
        ParticipantControlEnabledState participantControlEnabledState = default;
        bool stateUpdated = false;
        try
        {
            await _objLock.WaitAsync();
            LocalMicrophoneEnabledRequestState = ParticipantControlEnabledRequestState.Idle; //reset the request state back to Idle whenever the user mutes/unmutes
            participantControlEnabledState = GetLocalMicrophoneEnabledState();
            _microphoneEnabledStates[_localParticipantId] = participantControlEnabledState;
            stateUpdated = true;
        }
        catch (ArgumentNullException ex)
        {
            _logger.LogError(ex, $"Exception in {nameof(Call_MutedChanged)}");
        }
        finally
        {
            _objLock.Release();
        }
        if(stateUpdated)
        {
            _remoteParticipantControl.InvokeMicrophoneEnabledStatesUpdatedEvent();
            await SendParticipantControlEnabledStateUpdateMessageAsync(null, participantControlEnabledState);
        }
    }

    /// <summary>
    /// Only the outer envelope's JSON errors are caught and logged here. A message with a null Data
    /// payload, or a type other than the two handled cases, is ignored.
    /// </summary>
    private async void DataChannel_MessageReady(object? sender, DataChannelMessageReadyEventArgs e)
    {
        DataChannelMessage dataChannelMessage;
        try
        {
            dataChannelMessage = JsonSerializer.Deserialize<DataChannelMessage>(e.Message);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, $"Exception in {nameof(DataChannel_MessageReady)}");
            return;
        }
        switch (dataChannelMessage.Type)
        {
            case MessageType.MicrophoneStateRequest:
                ParticipantControlEnabledStateRequestMessage? participantControlEnabledStateRequestMessage = dataChannelMessage.Data == null ?
                    null :
                    JsonSerializer.Deserialize<ParticipantControlEnabledStateRequestMessage>(dataChannelMessage.Data.Value);
                if (participantControlEnabledStateRequestMessage != null)
                    await HandleParticipantControlEnabledStateRequestMessageAsync(participantControlEnabledStateRequestMessage.Value);
                break;
            case MessageType.MicrophoneStateUpdate:
                ParticipantControlEnabledStateUpdateMessage? participantControlEnabledStateUpdateMessage = dataChannelMessage.Data == null ?
                    null :
                    JsonSerializer.Deserialize<ParticipantControlEnabledStateUpdateMessage>(dataChannelMessage.Data.Value);
                if (participantControlEnabledStateUpdateMessage != null)
                    await HandleParticipantControlEnabledStateUpdateMessageAsync(participantControlEnabledStateUpdateMessage.Value);
                break;
        }
    }

    /// <summary>
    /// Replies only to the requesting participant with a snapshot of the local state. Requests with
    /// an empty or whitespace participant id get no reply.
    /// </summary>
    private async Task HandleParticipantControlEnabledStateRequestMessageAsync(ParticipantControlEnabledStateRequestMessage participantControlEnabledStateRequestMessage)
    {
        if (!string.IsNullOrWhiteSpace(participantControlEnabledStateRequestMessage.ParticipantId))
        {
            ParticipantControlEnabledState participantControlEnabledState;
            try
            {
                // The snapshot is taken under the lock, and the lock is released before the send,
                // which takes it again.
                await _objLock.WaitAsync();
                participantControlEnabledState = GetLocalMicrophoneEnabledState();
            }
            finally
            {
                _objLock.Release();
            }
            var userIds = new CommunicationIdentifier[] { CommunicationIdentifier.Parse(participantControlEnabledStateRequestMessage.ParticipantId) };
            await SendParticipantControlEnabledStateUpdateMessageAsync(userIds, participantControlEnabledState);
        }
    }

    /// <summary>
    /// Overwrites the entry for the sender's participant id with the received state, so the newest
    /// message wins. A null id makes the dictionary indexer throw ArgumentNullException, which is
    /// logged here. The event is raised in either case.
    /// </summary>
    private async Task HandleParticipantControlEnabledStateUpdateMessageAsync(ParticipantControlEnabledStateUpdateMessage participantControlEnabledStateUpdateMessage)
    {
        try
        {
            await _objLock.WaitAsync();
            _microphoneEnabledStates[participantControlEnabledStateUpdateMessage.ParticipantId] = participantControlEnabledStateUpdateMessage.ParticipantControlEnabledState;
        }
        catch (ArgumentNullException ex)
        {
            _logger.LogError(ex, $"Exception in {nameof(HandleParticipantControlEnabledStateUpdateMessageAsync)}");
        }
        finally
        {
            _objLock.Release();
        }
        _remoteParticipantControl.InvokeMicrophoneEnabledStatesUpdatedEvent();
    }

    /// <summary>
    /// Builds the local entry from the current request state and the on-flag, which is derived as
    /// !IsMuted.
    /// </summary>
    private ParticipantControlEnabledState GetLocalMicrophoneEnabledState()
    {
        return new ParticipantControlEnabledState(_localParticipantId, LocalMicrophoneEnabledRequestState, !_call.IsMuted, true);
    }

    /// <summary>
    /// Wraps the sender's id and state in an update message and serializes it to a JsonElement,
    /// which becomes the envelope's Data.
    /// </summary>
    private async Task SendParticipantControlEnabledStateUpdateMessageAsync(CommunicationIdentifier[]? userIds, ParticipantControlEnabledState participantControlEnabledState)
    {
        var participantControlEnabledStateData = JsonSerializer.SerializeToElement(new ParticipantControlEnabledStateUpdateMessage(_localParticipantId, participantControlEnabledState));
        var dataChannelMessage = new DataChannelMessage(MessageType.MicrophoneStateUpdate, participantControlEnabledStateData);
        await SendParticipantControlEnabledStateMessageAsync(userIds, dataChannelMessage);
    }

    /// <summary>
    /// Sends a request carrying only the local id, so recipients know whom to answer.
    /// </summary>
    private async Task SendParticipantControlEnabledStateRequestMessageAsync(CommunicationIdentifier[]? userIds)
    {
        var participantControlEnabledStateData = JsonSerializer.SerializeToElement(new ParticipantControlEnabledStateRequestMessage(_localParticipantId));
        var dataChannelMessage = new DataChannelMessage(MessageType.MicrophoneStateRequest, participantControlEnabledStateData);
        await SendParticipantControlEnabledStateMessageAsync(userIds, dataChannelMessage);
    }

    /// <summary>
    /// Sets the recipients and sends the message as one locked step, so another send cannot change
    /// the participant list in between. userIds may be null and is passed to SetParticipantsAsync
    /// unchanged.
    /// </summary>
    private async Task SendParticipantControlEnabledStateMessageAsync(CommunicationIdentifier[]? userIds, DataChannelMessage message)
    {
        try
        {
            await _objLock.WaitAsync();
            await _dataChannel.SetParticipantsAsync(1102, userIds);
            await _dataChannel.SendMessageAsync(1102, JsonSerializer.Serialize(message));
        }
        finally
        {
            _objLock.Release();
        }
    }
}
