/*
 * Reports a call message type and call state, with optional sequences of remote participants added
 * and removed. Either sequence is null, not empty, when omitted, so readers must check for null
 * before enumerating.
 */
using Selrodex.UnifiedClient.Services.Models.Call;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public class CallMessage
    {
        public CallMessage(CallMessageType type, CallState state, IEnumerable<RemoteParticipantInfo>? added = null, IEnumerable<RemoteParticipantInfo>? removed = null)
        {
            Type = type;
            State = state;
            Added = added;
            Removed = removed;
        }

        public CallMessageType Type { get; }
        public CallState State { get; }
        public IEnumerable<RemoteParticipantInfo>? Added { get; }
        public IEnumerable<RemoteParticipantInfo>? Removed { get; }
    }
}
