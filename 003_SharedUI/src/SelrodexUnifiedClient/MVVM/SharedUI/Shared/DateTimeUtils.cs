/*
 * Formats a start and end instant as local short times joined by " - ", for example "9:00 AM -
 * 10:00 AM" in en-US. When showDay is set, it appends ". " and the start's long date, using the
 * current culture.
 */
using System;
namespace Selrodex.UnifiedClient.SharedUI.Shared;
public static class DateTimeUtils
{
    public static string GetDateTimeFromStartToEnd(DateTime start, DateTime end, bool showDay)
    {
        var startTimeStr = start.ToLocalTime().ToString("t");
        var endTimeStr = end.ToLocalTime().ToString("t");
        var timeStr = $"{startTimeStr} - {endTimeStr}";
        if (showDay)
        {
            var dayStr = start.ToLocalTime().ToString("D");
            timeStr += $". {dayStr}";
        }
        return timeStr;
    }
}
