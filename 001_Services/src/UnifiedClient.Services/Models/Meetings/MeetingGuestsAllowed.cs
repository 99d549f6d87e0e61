namespace Selrodex.UnifiedClient.Services.Models.Meetings
{
    /// <summary>
    /// Extensions for meeting guests allowed enum
    /// </summary>
    public static class MeetingGuestsAllowedExtensions
    {
        /// <summary>
        /// Gets a flag that indicates whether the user can change the value of the meeting guests allowed setting.
        /// </summary>
        /// <param name="value">Meeting guests allowed value to adjust</param>
        /// <returns>Whether or not the value can be changed from the UI.</returns>
        public static bool CanToggle(this MeetingGuestsAllowed value)
        {
            return value is MeetingGuestsAllowed.DefaultEnabled or MeetingGuestsAllowed.DefaultDisabled;
        }
    }
}
