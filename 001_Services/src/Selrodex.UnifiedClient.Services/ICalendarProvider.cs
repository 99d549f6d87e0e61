/*
 * Returns calendar events between two dates, cancellably, and exposes a CalendarNotificationCode
 * LastResult.
 */
using Selrodex.UnifiedClient.Services.Models.Calendar;

namespace Selrodex.UnifiedClient.Services;

public interface ICalendarProvider
{
    CalendarNotificationCode LastResult { get; }

    Task<CalendarEventList> GetCalendarEventsAsync(DateTime startDate, DateTime endDate, CancellationToken cancellationToken);
}
