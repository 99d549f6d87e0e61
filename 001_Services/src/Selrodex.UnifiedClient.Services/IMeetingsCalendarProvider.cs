/*
 * Joins ICalendarProvider and INotifyPropertyChanged without adding members.
 */
using System.ComponentModel;

namespace Selrodex.UnifiedClient.Services;

public interface IMeetingsCalendarProvider : ICalendarProvider, INotifyPropertyChanged
{
}
