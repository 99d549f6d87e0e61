/*
 * Record tying a message type to a server call id, with an optional transcript summary that is
 * null when omitted. Record equality compares all three values, and the init setters allow changed
 * copies through with-expressions.
 */
using Selrodex.UnifiedClient.Services.Models.CallTranscript;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public record CallTranscriptServiceMessage
    {
        public CallTranscriptServiceMessage(CallTranscriptServiceMessageType type, string serverCallId, CallTranscriptSummary? callTranscriptSummary = null)
        {
            Type = type;
            ServerCallId = serverCallId;
            CallTranscriptSummary = callTranscriptSummary;
        }

        public CallTranscriptServiceMessageType Type { get; init; }
        public string ServerCallId { get; init; }
        public CallTranscriptSummary? CallTranscriptSummary { get; init; }
    }
}
