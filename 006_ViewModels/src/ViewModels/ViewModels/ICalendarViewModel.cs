using Selrodex.UnifiedClient.ViewModels.Models;
using System;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.ViewModels;

public interface ICalendarViewModel : IViewModelBase
{
    /// <summary>
    /// Flag to determine whether the Calendar should be accessible in the app
    /// </summary>
    bool ShowCalendar { get; }

    CalendarEventDMList Events { get; }

    Task LoadEventsForDateRangeAsync(DateTime startDate, DateTime endDate);
}
