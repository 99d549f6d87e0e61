/*
 * Tracks the participant-control capabilities of each call member by exchanging request and update
 * messages over data channel 1101, keeping the latest set per participant id in a dictionary. When
 * the call connects, it sends a request with no recipient list, records its own set and sends that
 * set out the same way. An incoming request is answered with the local set addressed to the
 * requester alone, and an incoming update is stored under the id carried in its payload. Members
 * who leave are dropped, SynchronizeStateAsync asks only communication users not yet known, and a
 * single-slot semaphore guards the dictionary and each send.
 */
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.Capabilities;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl;

internal class ParticipantControlCapabilitiesManager : BaseParticipantControlStateManager, IDisposable
{
    private readonly ILogger _logger;
    private readonly RemoteParticipantControl _remoteParticipantControl;
    private readonly Call _call;
    private readonly IDataChannel _dataChannel;
    private readonly string _localParticipantId;
    private readonly ParticipantControlCapabilities _localParticipantControlCapabilities;
    /// <summary>
    /// Latest capabilities per participant id, including the local participant once the call
    /// connects; written under _objLock, but the ParticipantControlCapabilities getter and the two
    /// lookup methods read it without taking the lock.
    /// </summary>
    private readonly Dictionary<string, ParticipantControlCapabilities> _participantControlCapabilities = [];
    /// <summary>
    /// Single-slot and not reentrant: a method holding it must release it before calling
    /// SendParticipantControlCapabilitiesMessageAsync, which takes it too, or that await would
    /// never complete.
    /// </summary>
    private readonly SemaphoreSlim _objLock = new(1, 1);
    private bool _disposed;

    public IReadOnlyList<ParticipantControlCapabilities> ParticipantControlCapabilities
    {
        get
        {
            // ToList hands callers a snapshot, so later additions or removals do not change a list
            // they already hold.
            return _participantControlCapabilities.Values.ToList();
        }
    }

    public ParticipantControlCapabilitiesManager(RemoteParticipantControl remoteParticipantControl, Call call, ParticipantControlCapabilities localParticipantControlCapabilities)
    {
        _logger = Logging.LoggerFactory.CreateLogger<ParticipantControlCapabilitiesManager>();
        _remoteParticipantControl = remoteParticipantControl;
        _call = call;
        _dataChannel = _call.DataChannel;
        _localParticipantId = _call.UserId.Id;
        _localParticipantControlCapabilities = localParticipantControlCapabilities;

        _call.RemoteParticipantsUpdated += Call_RemoteParticipantsUpdated;
        _call.StateChanged += Call_StateChanged;
        // The same channel id must be kept in the unregister call in Dispose and in
        // SendParticipantControlCapabilitiesMessageAsync.
        _dataChannel.RegisterMessageReadyEventHandlerForChannelId(1101, DataChannel_MessageReady);
    }

    /// <summary>
    /// Unhooking the call and data-channel handlers stops further events from writing to the
    /// dictionary after disposal; _disposed makes a second call do nothing, and base.Dispose runs
    /// only on the disposing path.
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
                _dataChannel.UnregisterMessageReadyEventHandlerForChannelId(1101, DataChannel_MessageReady);

                _participantControlCapabilities.Clear();
            }

            _disposed = true;
        }
    }

    internal bool HasCapabilityEnabled(string participantId, ParticipantControlCapabilityType capabilityType)
    {
        // An id with no recorded set, such as a peer that has not answered a request yet, counts
        // as having the capability disabled.
        if (_participantControlCapabilities.TryGetValue(participantId, out var participantControlCapabilities))
        {
            return participantControlCapabilities.HasCapabilityEnabled(capabilityType);
        }

        return false;
    }

    internal bool TryGetCapability(string participantId, ParticipantControlCapabilityType capabilityType, out ParticipantControlCapability? participantControlCapability)
    {
        // Cleared first so the unknown-participant path returns false with a null out value.
        participantControlCapability = null;

        if (_participantControlCapabilities.TryGetValue(participantId, out var participantControlCapabilities))
        {
            return participantControlCapabilities.TryGetCapability(capabilityType, out participantControlCapability);
        }

        return false;
    }

    protected override async Task SynchronizeStateAsync()
    {
        // Ids are gathered under the lock, but requests go out only after release, because the
        // send takes the same semaphore.
        List<CommunicationIdentifier> usersToRequest = [];
        try
        {
            await _objLock.WaitAsync();

            // Only CommunicationUser participants are considered, so other kinds are never asked
            // here.
            var remoteParticipantIds = _call.RemoteParticipants.Values.Where(x => x.Kind == CommunicationIdentifierKind.CommunicationUser).Select(x => x.Id).ToList();
            foreach (string remoteParticipantId in remoteParticipantIds)
            {
                if (!_participantControlCapabilities.ContainsKey(remoteParticipantId))
                {
                    // Example: remote users A and B with only A already known yields one request
                    // addressed to B alone.
                    usersToRequest.Add(CommunicationIdentifier.Parse(remoteParticipantId));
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
            await SendParticipantControlCapabilitiesRequestMessageAsync(usersToRequest.ToArray());
        }
    }

    private async void Call_RemoteParticipantsUpdated(object? sender, RemoteParticipantsUpdatedEventArgs e)
    {
        var changes = false;
        try
        {
            await _objLock.WaitAsync();

            // Dictionary keys are compared against the keys of the call's RemoteParticipants map.
            var remoteParticipantIds = _call.RemoteParticipants.Keys.ToList();
            List<string> participantIds = _participantControlCapabilities.Keys.ToList();
            foreach (string participantId in participantIds)
            {
                // The local id is not among the remote participants, so it is skipped explicitly
                // to keep the entry added on connect.
                if (participantId != _localParticipantId
                    && !remoteParticipantIds.Contains(participantId))
                {
                    _participantControlCapabilities.Remove(participantId);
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

        // Raised after the lock is released and only when at least one entry was removed.
        if (changes)
        {
            _remoteParticipantControl.InvokeCapabilitiesUpdatedEvent();
        }
    }

    private async void Call_StateChanged(object? sender, CallStateChangedEventArgs e)
    {
        // Other call states are ignored.
        if (e.State == CallState.Connected)
        {
            // Order matters: the request goes out first, outside the lock since the send acquires
            // it itself, then the local entry is stored, then the local set is sent and the event
            // raised.
            await SendParticipantControlCapabilitiesRequestMessageAsync(null);

            try
            {
                await _objLock.WaitAsync();

                // Stored so the local participant appears in ParticipantControlCapabilities and
                // answers HasCapabilityEnabled for its own id.
                _participantControlCapabilities[_localParticipantId] = _localParticipantControlCapabilities;
            }
            finally
            {
                _objLock.Release();
            }
            await SendParticipantControlCapabilitiesUpdateMessageAsync(null, _localParticipantControlCapabilities);
            _remoteParticipantControl.InvokeCapabilitiesUpdatedEvent();
        }
    }

    private async void DataChannel_MessageReady(object? sender, DataChannelMessageReadyEventArgs e)
    {
        try
        {
            // The envelope holds a type and an optional JSON payload, which is deserialized in a
            // second step by type; a missing payload does nothing, and unlisted types fall through
            // the switch.
            var dataChannelMessage = JsonSerializer.Deserialize<DataChannelMessage>(e.Message);
            switch (dataChannelMessage.Type)
            {
                case MessageType.ParticipantControlCapabilitiesRequest:
                    ParticipantControlCapabilitiesRequestMessage? participantControlCapabilitiesRequestMessage = dataChannelMessage.Data != null ? JsonSerializer.Deserialize<ParticipantControlCapabilitiesRequestMessage>(dataChannelMessage.Data.Value) : null;
                    if (participantControlCapabilitiesRequestMessage != null)
                    {
                        await HandleParticipantControlCapabilitiesRequestMessageAsync(participantControlCapabilitiesRequestMessage.Value);
                    }
                    break;
                case MessageType.ParticipantControlCapabilitiesUpdate:
                    ParticipantControlCapabilitiesUpdateMessage? participantControlCapabilitiesUpdateMessage = dataChannelMessage.Data != null ? JsonSerializer.Deserialize<ParticipantControlCapabilitiesUpdateMessage>(dataChannelMessage.Data.Value) : null;
                    if (participantControlCapabilitiesUpdateMessage != null)
                    {
                        await HandleParticipantControlCapabilitiesUpdateMessageAsync(participantControlCapabilitiesUpdateMessage.Value);
                    }
                    break;
            }
        }
        catch (Exception ex)
        {
            // The handler is async void, so every exception, including malformed JSON, is caught
            // and logged here rather than escaping the event.
            _logger.LogError(ex, $"Exception in {nameof(DataChannel_MessageReady)}");
        }
    }

    private async Task HandleParticipantControlCapabilitiesRequestMessageAsync(ParticipantControlCapabilitiesRequestMessage participantControlCapabilitiesRequestMessage)
    {
        // Requests with an empty or whitespace-only id are dropped, as there is no one to address
        // a reply to.
        if (!String.IsNullOrWhiteSpace(participantControlCapabilitiesRequestMessage.ParticipantId))
        {
            // This local shadows the field; the field is copied under the lock, which is released
            // before the send takes it again.
            ParticipantControlCapabilities _localParticipantControlCapabilities;
            try
            {
                await _objLock.WaitAsync();

                _localParticipantControlCapabilities = this._localParticipantControlCapabilities;
            }
            finally
            {
                _objLock.Release();
            }

            // The reply is addressed only to the requester.
            await SendParticipantControlCapabilitiesUpdateMessageAsync([CommunicationIdentifier.Parse(participantControlCapabilitiesRequestMessage.ParticipantId)], _localParticipantControlCapabilities);
        }
    }

    private async Task HandleParticipantControlCapabilitiesUpdateMessageAsync(ParticipantControlCapabilitiesUpdateMessage participantControlCapabilitiesUpdateMessage)
    {
        try
        {
            await _objLock.WaitAsync();

            ParticipantControlCapabilities participantControlCapabilities = participantControlCapabilitiesUpdateMessage.ParticipantControlCapabilities;
            // Keyed by the id inside the capabilities payload, not the message's sender id; a
            // later update for the same id replaces the earlier one. A null id makes the indexer
            // throw ArgumentNullException, which is logged, and the event below still fires.
            _participantControlCapabilities[participantControlCapabilities.ParticipantId] = participantControlCapabilities;
        }
        catch (ArgumentNullException ex)
        {
            _logger.LogError(ex, "Exception in HandleParticipantControlCapabilitiesUpdateMessageAsync");
        }
        finally
        {
            _objLock.Release();
        }

        _remoteParticipantControl.InvokeCapabilitiesUpdatedEvent();
    }

    private async Task SendParticipantControlCapabilitiesUpdateMessageAsync(CommunicationIdentifier[]? userIds, ParticipantControlCapabilities participantControlCapabilities)
    {
        // The sender id is always the local participant, whatever set is passed in.
        var participantControlCapabilitiesUpdateMessage = new ParticipantControlCapabilitiesUpdateMessage(_localParticipantId, participantControlCapabilities);
        // Two-level encoding: the inner message becomes a JsonElement inside an envelope tagged
        // with its type, and the envelope is serialized to a string, matching the two Deserialize
        // steps in DataChannel_MessageReady.
        var dataElement = JsonSerializer.SerializeToElement(participantControlCapabilitiesUpdateMessage);
        var dataChannelMessage = new DataChannelMessage(MessageType.ParticipantControlCapabilitiesUpdate, dataElement);
        await SendParticipantControlCapabilitiesMessageAsync(userIds, dataChannelMessage);
    }

    private async Task SendParticipantControlCapabilitiesRequestMessageAsync(CommunicationIdentifier[]? userIds)
    {
        var participantControlCapabilitiesRequestMessage = new ParticipantControlCapabilitiesRequestMessage(_localParticipantId);
        JsonElement dataElement = JsonSerializer.SerializeToElement(participantControlCapabilitiesRequestMessage);
        var dataChannelMessage = new DataChannelMessage(MessageType.ParticipantControlCapabilitiesRequest, dataElement);
        await SendParticipantControlCapabilitiesMessageAsync(userIds, dataChannelMessage);
    }

    private async Task SendParticipantControlCapabilitiesMessageAsync(CommunicationIdentifier[]? userIds, DataChannelMessage message)
    {
        try
        {
            await _objLock.WaitAsync();

            // Setting recipients and sending share one lock hold, so another send from this class
            // cannot change the recipient list between the two calls.
            await _dataChannel.SetParticipantsAsync(1101, userIds);
            await _dataChannel.SendMessageAsync(1101, JsonSerializer.Serialize(message));
        }
        finally
        {
            _objLock.Release();
        }
    }
}
