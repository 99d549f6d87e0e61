/*
 * Carries a chat thread id, the participants to add to it, and a time used for sharing history.
 */
using System;
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.Services
{
    public class AddParticipantsRequest
    {
        public string ChatThreadId { get; set; }
        public List<Participant> Participants { get; set; } = new List<Participant>();
        public DateTimeOffset ShareHistoryTime { get; set; }
    }
}
