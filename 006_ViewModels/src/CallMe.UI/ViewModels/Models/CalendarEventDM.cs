/*
 * Holds one calendar entry for the view layer, with its organizer and participants, and classifies
 * it by which link fields are filled. A non-empty MeetingId marks an Onsight event, every other
 * entry counts as a Teams event, and a meeting is either an Onsight event or one with a JoinUrl.
 */
using System;
using System.Collections.ObjectModel;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;

namespace Selrodex.UnifiedClient.ViewModels.Models
{
    public class CalendarEventDM
    {
        public string Id { get; set; } = string.Empty;
        public string Subject { get; set; } = string.Empty;
        public string Body { get; set; } = string.Empty;
        /// <summary>
        /// Start and End default to the whole DateTime range until real times are set.
        /// </summary>
        public DateTime Start { get; set; } = DateTime.MinValue;
        public DateTime End { get; set; } = DateTime.MaxValue;
        public string Location { get; set; } = string.Empty;
        public string JoinUrl { get; set; } = string.Empty;
        public string MeetingId { get; set; } = string.Empty;
        public CalendarPersonDM Organizer { get; set; } = new CalendarPersonDM();
        public CalendarPersonDMList Participants { get; set; } = new CalendarPersonDMList();

        public bool Recurring { get; set; } = false;
        public CalendarPersonDM? AvatarParticipant { get; set; } = null;

        public bool IsOnsightEvent => string.IsNullOrEmpty(MeetingId) is false;
        public bool IsTeamsEvent => IsOnsightEvent is false;
        public bool IsMeeting => IsOnsightEvent || string.IsNullOrEmpty(JoinUrl) is false;
        public string ReferenceIdForCollections
        {
            get
            {
                // MeetingId "m1" returns "m1"; an empty MeetingId with a JoinUrl returns an id
                // derived from that URL; with both empty it falls back to Id.
                if (IsMeeting)
                {
                    if (IsOnsightEvent) return MeetingId;
                    else return MeetingKnowledgeItem.CreateMeetingIdForTeamsMeeting(JoinUrl);
                }
                return Id;
            }
        }
        
    }

    public class CalendarEventDMList : ObservableCollection<CalendarEventDM> { }
}
