/*
 * Calendar provider contract with property-change notification and a constant APIName.
 */
using System.ComponentModel;

namespace Selrodex.UnifiedClient.Services;

public interface IGraphCalendarProvider : ICalendarProvider, INotifyPropertyChanged
{
    public const string APIName = "GRAPH_CALENDAR_API";
}
