/*
 * A list of calendar events that can start empty or be filled from any sequence of events.
 */
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.Services.Models.Calendar
{
    public class CalendarEventList : List<CalendarEvent>
    {
        public CalendarEventList() : base() { }

        public CalendarEventList(IEnumerable<CalendarEvent> events) : base()
        {
            AddRange(events);
        }
    }
}
