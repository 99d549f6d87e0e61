/*
 * Pairs a message type with a list of calendar events; both are set once in the constructor and
 * cannot change afterwards.
 */
using Selrodex.UnifiedClient.Services.Models.Calendar;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public class CalendarMessage
    {
        public CalendarMessage(CalendarMessageType type, CalendarEventList events)
        {
            Type = type;
            Events = events;
        }

        public CalendarMessageType Type { get; }
        public CalendarEventList Events { get; }
    }
}
