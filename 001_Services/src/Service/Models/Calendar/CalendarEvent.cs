/*
 * Models a calendar meeting whose details the constructor sets once. The subject falls back to a
 * localized placeholder, and the event has an organizer and a participant list.
 */
using System;
using static Selrodex.UnifiedClient.Resources.Strings;

namespace Selrodex.UnifiedClient.Services.Models.Calendar
{
    public class CalendarEvent
    {
        public string Id { get; } = string.Empty;
        public string Body { get; } = string.Empty;
        public string Location { get; } = string.Empty;
        public string MeetingId { get; } = string.Empty;
        public string JoinUrl { get; } = string.Empty;
        public DateTime Start { get; } = DateTime.MinValue;
        /// <summary>
        /// With the parameterless constructor, Start stays at DateTime.MinValue and End at
        /// DateTime.MaxValue, so an empty event spans the whole DateTime range.
        /// </summary>
        public DateTime End { get; } = DateTime.MaxValue;

        public CalendarEvent()
        { }

        public CalendarEvent(string id, string subject, string body, string location, string joinUrl, string meetingId, DateTime start, DateTime end, CalendarPerson organizer, CalendarPersonList participants, bool recurring = false)
        {
            Id = id;
            this.subject = subject;
            Body = body;
            Location = location;
            JoinUrl = joinUrl;
            MeetingId = meetingId;
            Start = start;
            End = end;
            Organizer = organizer;
            // Participants starts as an empty list from its initializer, so the given people are
            // copied into it rather than replacing it. A null participants argument throws from
            // AddRange.
            Participants.AddRange(participants);
            Recurring = recurring;
        }

        private string subject = string.Empty;
        public string Subject
        {
            // A null, empty or whitespace-only subject reads as UntitledMeeting from the Strings
            // resources, while the field keeps the value that was set.
            get => string.IsNullOrWhiteSpace(subject) ? UntitledMeeting : subject;
            set => subject = value;
        }

        public bool Recurring { get; set; }

        public CalendarPerson Organizer { get; } = new CalendarPerson();

        public CalendarPersonList Participants { get; } = new CalendarPersonList();

        /// <summary>
        /// Participant used as an avatar to show who the meeting is with.
        /// </summary>
        public CalendarPerson AvatarParticipant { get; set; }
    }
}
