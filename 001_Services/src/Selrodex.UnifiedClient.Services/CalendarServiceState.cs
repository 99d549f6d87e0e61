/*
 * Values of ICalendarService.State: idle, initializing, or getting the calendar.
 */
namespace Selrodex.UnifiedClient.Services;

public enum CalendarServiceState
{
    Idle,
    Initializing,
    GettingCalendar,
}
