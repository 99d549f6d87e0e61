/*
 * Adds call-recording details to a knowledge item: an index, a start time, a server call id and a
 * URL. The start time defaults to MinValue.
 */
using System;

namespace Selrodex.UnifiedClient.ViewModels
{
    public class CallRecordingKnowledgeItemDM : KnowledgeItemDM
    {
        public int Index { get; set; }
        public DateTimeOffset RecordingStartTime { get; set; } = DateTimeOffset.MinValue;
        public string ServerCallId { get; set; } = string.Empty;
        public string Url { get; set; } = string.Empty;
    }
}
