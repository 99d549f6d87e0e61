/*
 * Calendar result codes, used both as ICalendarService notifications and as LastResult values.
 */
namespace Selrodex.UnifiedClient.Services;

public enum CalendarNotificationCode
{
    Success,
    Error,
    ErrorGettingCalendar,
    InvalidDateRange,
    CalendarDisabled,
    UserNotLoggedIn,
}
