/*
 * Tracks which call participants, the local user included, are recording locally or have a pending
 * start or stop request, in a dictionary keyed by participant id. Local changes arrive through the
 * recording object's events and through
 * RemoteRequestUpdateLocalRecordingParticipantRequestStateAsync, while peers' states arrive as
 * JSON envelopes on a data channel. The handlers and the request method change the dictionary only
 * while holding a single-slot semaphore, and they raise the participants-updated event on
 * RemoteParticipantControl after releasing it. On reaching Connected the manager broadcasts a
 * state request, and each peer answers the requester directly with an update message. Dispose
 * unhooks the subscriptions the constructor made.
 */
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.LocalRecording.LocalRecordingParticipantStateManager.Models;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.LocalRecording.LocalRecordingParticipantStateManager
{
    /// <summary>
    /// This class tracks the data about all Local Recording participants in the Call.
    /// </summary>
    internal class LocalRecordingParticipantStateManager : IDisposable
    {
        /// <summary>
        /// Keyed by participant id, and the local participant is stored under _localParticipantId
        /// next to the remote ones.
        /// </summary>
        private readonly Dictionary<string, LocalRecordingParticipantInfo> _localRecordingParticipants = new();
        private readonly ILogger _logger;
        /// <summary>
        /// Used as an async mutex with one slot. It is not reentrant, so a method holding it must
        /// release it before calling SendLocalRecordingParticipantStateManagerMessageAsync, which
        /// acquires it again.
        /// </summary>
        private readonly SemaphoreSlim _objLock = new(1, 1);
        private readonly RemoteParticipantControl _remoteParticipantControl;
        private readonly Call _call;
        private readonly IDataChannel _dataChannel;
        private readonly ILocalCallRecording _localCallRecording;
        private readonly string _localParticipantId;
        private bool _disposed;

        /// <summary>
        /// Returns a copy of the values taken without the lock, so callers can enumerate it while
        /// handlers keep changing the dictionary.
        /// </summary>
        public IReadOnlyList<LocalRecordingParticipantInfo> LocalRecordingParticipants =>
            _localRecordingParticipants.Values.ToList().AsReadOnly();

        /// <summary>
        /// The local user's own request state, which is sent to peers in every update. Only the
        /// remote-request method and the RecordingRequestStateChanged handler change it.
        /// </summary>
        public LocalRecordingParticipantRequestState LocalRecordingParticipantRequestState { get; private set; }

        public LocalRecordingParticipantStateManager(RemoteParticipantControl remoteParticipantControl, Call call)
        {
            _logger = Logging.LoggerFactory.CreateLogger<LocalRecordingParticipantStateManager>();
            _remoteParticipantControl = remoteParticipantControl;

            _call = call;
            _dataChannel = _call.DataChannel;
            _localCallRecording = _call.LocalCallRecording;
            _localParticipantId = _call.UserId.Id;

            _call.RemoteParticipantsUpdated += Call_RemoteParticipantsUpdated;
            _call.StateChanged += Call_StateChanged;
            // The handler listens on the same channel id that SetParticipantsAsync and
            // SendMessageAsync use below, so requests and replies meet on one channel.
            _dataChannel.RegisterMessageReadyEventHandlerForChannelId(1200, DataChannel_MessageReady);
            _localCallRecording.IsLocalRecordingActiveChanged += LocalCallRecording_IsLocalRecordingActiveChanged;
            _localCallRecording.RecordingRequestStateChanged += LocalCallRecording_RecordingRequestStateChanged;
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Safe to call more than once because of _disposed. Only the disposing path does work: it
        /// removes each subscription made in the constructor and empties the dictionary.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                _call.RemoteParticipantsUpdated -= Call_RemoteParticipantsUpdated;
                _call.StateChanged -= Call_StateChanged;
                _dataChannel.UnregisterMessageReadyEventHandlerForChannelId(1200, DataChannel_MessageReady);
                _localCallRecording.IsLocalRecordingActiveChanged -= LocalCallRecording_IsLocalRecordingActiveChanged;
                _localCallRecording.RecordingRequestStateChanged -= LocalCallRecording_RecordingRequestStateChanged;

                _localRecordingParticipants.Clear();
            }

            _disposed = true;
        }

        /// <summary>
        /// Sets the local participant's request state when a remote participant asks for it. The
        /// request is accepted only if the value differs from the current one and the recording
        /// object's own request state is Idle. Idle is then always accepted, StartRequested only
        /// while not recording, and StopRequested only while recording. For example, StartRequested
        /// while recording is active is rejected and the method returns false. An accepted change
        /// updates the local entry, notifies listeners and broadcasts the new snapshot.
        /// </summary>
        internal async Task<bool> RemoteRequestUpdateLocalRecordingParticipantRequestStateAsync(LocalRecordingParticipantRequestState newLocalRecordingParticipantRequestState)
        {
            LocalRecordingParticipantInfo localRecordingParticipantInfo = default;
            var stateUpdated = false;

            try
            {
                await _objLock.WaitAsync();

                if (LocalRecordingParticipantRequestState != newLocalRecordingParticipantRequestState && _localCallRecording.RecordingRequestState == LocalRecordingRequestState.Idle)
                {
                    if (newLocalRecordingParticipantRequestState == LocalRecordingParticipantRequestState.Idle)
                    {
                        LocalRecordingParticipantRequestState = newLocalRecordingParticipantRequestState;
                        stateUpdated = true;
                    }
                    else if (newLocalRecordingParticipantRequestState == LocalRecordingParticipantRequestState.StartRequested && !_localCallRecording.IsLocalRecordingActive)
                    {
                        LocalRecordingParticipantRequestState = newLocalRecordingParticipantRequestState;
                        stateUpdated = true;
                    }
                    else if (newLocalRecordingParticipantRequestState == LocalRecordingParticipantRequestState.StopRequested && _localCallRecording.IsLocalRecordingActive)
                    {
                        LocalRecordingParticipantRequestState = newLocalRecordingParticipantRequestState;
                        stateUpdated = true;
                    }
                }

                if (stateUpdated)
                {
                    localRecordingParticipantInfo = GetLocalRecordingParticipantInfo();

                    // Idle while not recording drops the local entry. Idle while recording keeps
                    // the entry with the refreshed state, and any non-Idle state stores it.
                    if (LocalRecordingParticipantRequestState == LocalRecordingParticipantRequestState.Idle && !_localCallRecording.IsLocalRecordingActive)
                    {
                        _ = _localRecordingParticipants.Remove(_localParticipantId);
                    }
                    else
                    {
                        _localRecordingParticipants[_localParticipantId] = localRecordingParticipantInfo;
                    }
                }
            }
            finally
            {
                _objLock.Release();
            }

            // Notifying and sending happen only after the lock is released, because the send path
            // takes the same semaphore and would wait forever if it were still held.
            if (stateUpdated)
            {
                _remoteParticipantControl.InvokeLocalRecordingParticipantsUpdatedEvent();
                // Passes null as the recipient list, as the broadcast paths here do. Replies to a
                // request pass the requester's id instead.
                await SendLocalRecordingParticipantStateUpdateMessageAsync(null, localRecordingParticipantInfo);
            }

            return stateUpdated;
        }

        /// <summary>
        /// Removes entries for participants who are no longer remote participants of the call. The
        /// local id is skipped because it never appears in RemoteParticipants. Listeners are
        /// notified only if at least one entry was removed.
        /// </summary>
        private async void Call_RemoteParticipantsUpdated(object? sender, RemoteParticipantsUpdatedEventArgs e)
        {
            var changes = false;

            try
            {
                await _objLock.WaitAsync();

                var remoteParticipantIds = _call.RemoteParticipants.Keys.ToList();

                // Iterates over a copy of the keys, so removing entries inside the loop does not
                // invalidate the enumerator.
                foreach (var participantId in _localRecordingParticipants.Keys.ToList())
                {
                    if (participantId != _localParticipantId && !remoteParticipantIds.Contains(participantId))
                    {
                        _localRecordingParticipants.Remove(participantId);
                        changes = true;
                    }
                }
            }
            catch (ArgumentNullException anex)
            {
                _logger.LogError(anex, "Exception in Call_RemoteParticipantsUpdated");
            }
            finally
            {
                _objLock.Release();
            }

            if (changes)
            {
                _remoteParticipantControl.InvokeLocalRecordingParticipantsUpdatedEvent();
            }
        }

        /// <summary>
        /// Decodes in two steps: first the envelope, whose Type selects the message kind, then its
        /// Data element into the matching message type. A message whose Data is null is skipped,
        /// and any other Type is ignored. A JSON error or null dereference while decoding or
        /// handling is logged instead of rethrown.
        /// </summary>
        private async void DataChannel_MessageReady(object? sender, DataChannelMessageReadyEventArgs e)
        {
            try
            {
                var dataChannelMessage = JsonSerializer.Deserialize<DataChannelMessage>(e.Message)!;

                switch (dataChannelMessage.Type)
                {
                    case MessageType.LocalRecordingParticipantStateRequest:
                        var localRecordingParticipantStateRequestMessage = dataChannelMessage.Data is null ? (LocalRecordingParticipantStateRequestMessage?)null : JsonSerializer.Deserialize<LocalRecordingParticipantStateRequestMessage>(dataChannelMessage.Data.Value);

                        if (localRecordingParticipantStateRequestMessage is not null)
                            await HandleLocalRecordingParticipantStateRequestMessageAsync(localRecordingParticipantStateRequestMessage.Value);
                        break;
                    case MessageType.LocalRecordingParticipantStateUpdate:
                        var localRecordingParticipantStateUpdateMessage = dataChannelMessage.Data is null ? (LocalRecordingParticipantStateUpdateMessage?)null : JsonSerializer.Deserialize<LocalRecordingParticipantStateUpdateMessage>(dataChannelMessage.Data.Value);

                        if (localRecordingParticipantStateUpdateMessage is not null)
                            await HandleLocalRecordingParticipantStateUpdateMessageAsync(localRecordingParticipantStateUpdateMessage.Value);
                        break;
                }
            }
            catch (JsonException jex)
            {
                _logger.LogError(jex, "Exception in DataChannel_MessageReady");
            }
            catch (NullReferenceException nrex)
            {
                _logger.LogError(nrex, "Exception in DataChannel_MessageReady");
            }
        }

        /// <summary>
        /// Answers a peer's state request by sending the current local snapshot only to the
        /// requester, whose id string is turned into an identifier with
        /// CommunicationIdentifier.Parse. Requests with an empty or whitespace-only id are ignored.
        /// The snapshot is taken under the lock, and the lock is released before sending.
        /// </summary>
        private async Task HandleLocalRecordingParticipantStateRequestMessageAsync(LocalRecordingParticipantStateRequestMessage localRecordingParticipantStateRequestMessage)
        {
            if (string.IsNullOrWhiteSpace(localRecordingParticipantStateRequestMessage.ParticipantId) == false)
            {
                LocalRecordingParticipantInfo localRecordingParticipantInfo;

                try
                {
                    await _objLock.WaitAsync();

                    localRecordingParticipantInfo = GetLocalRecordingParticipantInfo();
                }
                finally
                {
                    _objLock.Release();
                }

                await SendLocalRecordingParticipantStateUpdateMessageAsync(new CommunicationIdentifier[] { CommunicationIdentifier.Parse(localRecordingParticipantStateRequestMessage.ParticipantId) },
                    localRecordingParticipantInfo);
            }
        }

        /// <summary>
        /// Applies a peer's snapshot under the sender's ParticipantId from the message, not the id
        /// inside the info. It is stored when its request state is not Idle or it is recording, and
        /// removed otherwise. Listeners are notified after every message, even if nothing changed.
        /// </summary>
        private async Task HandleLocalRecordingParticipantStateUpdateMessageAsync(LocalRecordingParticipantStateUpdateMessage localRecordingParticipantStateUpdateMessage)
        {
            try
            {
                await _objLock.WaitAsync();

                var localRecordingParticipantInfo = localRecordingParticipantStateUpdateMessage.LocalRecordingParticipantInfo;

                if ((localRecordingParticipantInfo.RequestState != LocalRecordingParticipantRequestState.Idle) || localRecordingParticipantInfo.IsActive)
                {
                    _localRecordingParticipants[localRecordingParticipantStateUpdateMessage.ParticipantId] = localRecordingParticipantStateUpdateMessage.LocalRecordingParticipantInfo;
                }
                else
                {
                    _ = _localRecordingParticipants.Remove(localRecordingParticipantStateUpdateMessage.ParticipantId);
                }
            }
            catch (ArgumentNullException anex)
            {
                _logger.LogError(anex, "Exception in HandleLocalRecordingParticipantStateUpdateMessageAsync");
            }
            finally
            {
                _objLock.Release();
            }

            _remoteParticipantControl.InvokeLocalRecordingParticipantsUpdatedEvent();
        }

        /// <summary>
        /// Combines the current request state with the recording object's flags. Callers build it
        /// while holding the lock, so the state and flags are read together.
        /// </summary>
        private LocalRecordingParticipantInfo GetLocalRecordingParticipantInfo() => 
            new(_localParticipantId, LocalRecordingParticipantRequestState, _localCallRecording.IsLocalRecordingActive,
                _localCallRecording.IsLocalAudio, _localCallRecording.IsRemoteAudio, _localCallRecording.IsScreenShare);

        /// <summary>
        /// Holds the lock across both calls, so another send cannot replace the recipient list
        /// between SetParticipantsAsync and SendMessageAsync. Callers must not already hold the
        /// lock.
        /// </summary>
        private async Task SendLocalRecordingParticipantStateManagerMessageAsync(CommunicationIdentifier[]? userIds, DataChannelMessage message)
        {
            try
            {
                await _objLock.WaitAsync();

                await _dataChannel.SetParticipantsAsync(1200, userIds);
                await _dataChannel.SendMessageAsync(1200, JsonSerializer.Serialize(message));
            }
            finally
            {
                _objLock.Release();
            }
        }

        /// <summary>
        /// Serializes the sender-tagged update into a JsonElement and wraps it in an envelope that
        /// is serialized again when sent. This nesting matches the two-step decoding in
        /// DataChannel_MessageReady.
        /// </summary>
        private async Task SendLocalRecordingParticipantStateUpdateMessageAsync(CommunicationIdentifier[]? userIds, LocalRecordingParticipantInfo localRecordingParticipantInfo)
        {
            var localRecordingParticipantStateUpdateMessage = new LocalRecordingParticipantStateUpdateMessage(_localParticipantId, localRecordingParticipantInfo);
            var localRecordingParticipantStateUpdateElement = JsonSerializer.SerializeToElement(localRecordingParticipantStateUpdateMessage);
            var dataChannelMessage = new DataChannelMessage(MessageType.LocalRecordingParticipantStateUpdate, localRecordingParticipantStateUpdateElement);

            await SendLocalRecordingParticipantStateManagerMessageAsync(userIds, dataChannelMessage);
        }

        /// <summary>
        /// The request carries the local id so that peers can address their replies to this
        /// participant alone.
        /// </summary>
        private async Task SendLocalRecordingParticipantStateRequestMessageAsync()
        {
            var localRecordingParticipantStateRequestMessage = new LocalRecordingParticipantStateRequestMessage(_localParticipantId);
            var localRecordingParticipantStateRequestElement = JsonSerializer.SerializeToElement(localRecordingParticipantStateRequestMessage);
            var dataChannelMessage = new DataChannelMessage(MessageType.LocalRecordingParticipantStateRequest, localRecordingParticipantStateRequestElement);

            await SendLocalRecordingParticipantStateManagerMessageAsync(null, dataChannelMessage);
        }

        /// <summary>
        /// Only the transition to Connected sends a request; every other state is ignored.
        /// </summary>
        private async void Call_StateChanged(object? sender, CallStateChangedEventArgs e)
        {
            // Send LocalRecordingParticipantStateRequest when joining a call.
            if (e.State == CallState.Connected)
                await SendLocalRecordingParticipantStateRequestMessageAsync();
        }

        /// <summary>
        /// Mirrors a change in local recording activity into the dictionary. The local entry is
        /// stored while recording and removed when recording stops, whatever the request state is.
        /// Unless the caught exception occurs, listeners are notified and the snapshot is broadcast
        /// every time.
        /// </summary>
        private async void LocalCallRecording_IsLocalRecordingActiveChanged(object? sender, EventArgs e)
        {
            LocalRecordingParticipantInfo localRecordingParticipantInfo = default;
            var stateUpdated = false;

            try
            {
                await _objLock.WaitAsync();

                localRecordingParticipantInfo = GetLocalRecordingParticipantInfo();

                if (_localCallRecording.IsLocalRecordingActive)
                    _localRecordingParticipants[_localParticipantId] = localRecordingParticipantInfo;
                else
                    _ = _localRecordingParticipants.Remove(_localParticipantId);

                stateUpdated = true;
            }
            catch (ArgumentNullException anex)
            {
                _logger.LogError(anex, "Exception in LocalCallRecording_IsLocalRecordingActiveChanged");
            }
            finally
            {
                _objLock.Release();
            }

            if (stateUpdated)
            {
                _remoteParticipantControl.InvokeLocalRecordingParticipantsUpdatedEvent();
                await SendLocalRecordingParticipantStateUpdateMessageAsync(null, localRecordingParticipantInfo);
            }
        }

        /// <summary>
        /// Resets the local request state to Idle once the recording object's own request state has
        /// returned to Idle. For example, after a StopRequested the recording stops, so
        /// IsLocalRecordingActive is false and the local entry is removed. Listeners are notified
        /// only if an entry was actually removed, but the reset snapshot is broadcast whenever the
        /// state was reset.
        /// </summary>
        private async void LocalCallRecording_RecordingRequestStateChanged(object? sender, EventArgs e)
        {
            LocalRecordingParticipantInfo localRecordingParticipantInfo = default;
            var stateUpdated = false;
            var localRecordingParticipantsUpdated = false;

            try
            {
                await _objLock.WaitAsync();

                if (_localCallRecording.RecordingRequestState == LocalRecordingRequestState.Idle && LocalRecordingParticipantRequestState != LocalRecordingParticipantRequestState.Idle)
                {
                    LocalRecordingParticipantRequestState = LocalRecordingParticipantRequestState.Idle;

                    localRecordingParticipantInfo = GetLocalRecordingParticipantInfo();

                    // If we've just transitioned to the Idle state, and there isn't active recording occurring, remove this Local Recording Participant.
                    if (!_localCallRecording.IsLocalRecordingActive)
                        localRecordingParticipantsUpdated = _localRecordingParticipants.Remove(_localParticipantId);

                    stateUpdated = true;
                }
            }
            catch (ArgumentNullException anex)
            {
                _logger.LogError(anex, "Exception in LocalCallRecording_RecordingRequestStateChanged");
            }
            finally
            {
                _objLock.Release();
            }

            // Remove returns false when no local entry existed, so in that case listeners are not
            // told of a change that did not happen.
            if (localRecordingParticipantsUpdated)
            {
                _remoteParticipantControl.InvokeLocalRecordingParticipantsUpdatedEvent();
            }

            if (stateUpdated)
            {
                await SendLocalRecordingParticipantStateUpdateMessageAsync(null, localRecordingParticipantInfo);
            }
        }
    }
}
