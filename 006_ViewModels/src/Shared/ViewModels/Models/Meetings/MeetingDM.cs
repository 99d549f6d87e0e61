/*
 * Holds a meeting's data as plain settable properties. Identifiers, topic and join URL default to
 * empty strings, never null. Start and end times, message, participants and spoken language are
 * nullable and stay null unless assigned. Participants uses the MeetingParticipant type from the
 * services meeting models.
 */
using Selrodex.UnifiedClient.Services.Models.Meetings;

namespace Selrodex.UnifiedClient.ViewModels
{
    public class MeetingDM
    {
        public string Id { get; set; } = string.Empty;
        public string OwnerId { get; set; } = string.Empty;
        public string Topic { get; set; } = string.Empty;
        public string JoinUrl { get; set; } = string.Empty;
        public bool AllowGuests { get; set; }
        public bool Private { get; set; }
        public DateTimeOffset? StartTime { get; set; }
        public DateTimeOffset? EndTime { get; set; }
        public string? Message { get; set; }
        public IEnumerable<MeetingParticipant>? Participants { get; set; }
        public string? DefaultSpokenLanguage { get; set; }
    }
}
