namespace Selrodex.UnifiedClient.Services.Models.Meetings
{
    /// <summary>
    /// Contains information for meeting updated notifications.
    /// </summary>
    public class MeetingNotificationArgs
    {
        /// <summary>
        /// Previous info about the meeting.
        /// </summary>
        public Meeting? OldMeeting { get; init; }

        /// <summary>
        /// New/Current information about the meeting.
        /// </summary>
        public Meeting? NewMeeting { get; init; }
    }
}
