/*
 * Meeting headings, each fetched from Localizer under a key equal to its property name.
 */
namespace Selrodex.UnifiedClient.Resources
{
    public static partial class Strings
    {
        public static string InstantMeetings => Localizer["InstantMeetings"];
        public static string ScheduledMeetings => Localizer["ScheduledMeetings"];
    }
}
