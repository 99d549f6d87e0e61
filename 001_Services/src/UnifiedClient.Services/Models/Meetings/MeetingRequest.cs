using System;

namespace Selrodex.UnifiedClient.Services.Models.Meetings
{
    /// <summary>
    /// Contains the body for a request to update a meeting.  Only valid meetings can be created to this
    /// usage will typically require the consumer to update the entire meeting as if it were a new one.
    /// </summary>
    public class MeetingRequest
    {
        /// <summary>
        /// Description of the meeting to be created
        /// </summary>
        public string? Topic { get; set; }

        /// <summary>
        /// Specifies whether this is a private meeting
        /// </summary>
        public bool? Private { get; set; } = false;

        /// <summary>
        /// Specifies whether guests are allowed to the created meeting
        /// </summary>
        public bool? AllowGuests { get; set; }

        /// <summary>
        /// Identifies the time the meeting is to start.  If provided, must be &lt; end time.
        /// </summary>
        public DateTimeOffset? StartTime { get; set; }

        /// <summary>
        /// Identifies the time the meeting is to end.  If provided, must be &gt; start time.
        /// </summary>
        public DateTimeOffset? EndTime { get; set; }

        /// <summary>
        /// Kind of a secondary topic description, allowing the creator to elaborate on the meeting if necessary (e.g. "Remember to turn off
        /// your camera" or "Recurring meeting, so don't delete the series").
        /// </summary>
        public string? Message { get; set; }

        /// <summary>
        /// Indicates what culture should be used for the meeting (e.g. for generating meeting confirmations)
        /// </summary>
        public string? Culture { get; set; }

        /// <summary>
        /// Indicates what default spoken language should be used if necessary.  How this is used is up to the consumer of the api.
        /// </summary>
        public string? DefaultSpokenLanguage { get; set; }

        /// <summary>
        /// Contains the list of participants to be added / removed from the meeting.
        /// </summary>
        public MeetingParticipantRequest? Participants { get; set; }
    }
}
