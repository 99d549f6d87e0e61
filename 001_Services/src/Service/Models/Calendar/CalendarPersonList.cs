/*
 * A plain list of calendar people with only an empty constructor.
 */
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.Services.Models.Calendar
{
    public class CalendarPersonList : List<CalendarPerson>
    {
        public CalendarPersonList() : base() { }
    }
}
