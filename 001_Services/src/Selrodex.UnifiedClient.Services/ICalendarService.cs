/*
 * Exposes an Events list, state and last result, a date-range load method, an EventUpdated event
 * carrying a CalendarEvent, and a settable Graph meeting filter list.
 */
using Selrodex.UnifiedClient.Services.Models.Calendar;

namespace Selrodex.UnifiedClient.Services;

public interface ICalendarService : IServiceBase<CalendarNotificationCode>
{
    event EventHandler<CalendarEvent> EventUpdated;

    bool IsCalendarEnabled { get; }

    CalendarEventList Events { get; }

    CalendarServiceState State { get; }

    CalendarNotificationCode LastResult { get; }

    IList<string> GraphEventMeetingFilter { get; set; }

    Task LoadEventsForDateRangeAsync(DateTime startDate, DateTime endDate);
}
