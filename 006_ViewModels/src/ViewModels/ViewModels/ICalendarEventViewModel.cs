using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels;

public interface ICalendarEventViewModel : IViewModelBase<MeetingNotificationCodeDM>
{
    /// <summary>
    /// Calendar event.
    /// </summary>
    CalendarEventDM Event { get; set; }

    /// <summary>
    /// Onsight Meeting converted from calendar event.
    /// When meeting is not null it means that it was converted from a calendar event.
    /// </summary>
    MeetingDM Meeting { get; set; }

    /// <summary>
    /// User calendar email
    /// </summary>
    string UserEmail { get; }

    /// <summary>
    /// Calendar event collection id
    /// </summary>
    string CollectionId { get; set; }

    /// <summary>
    /// Return calendar event to UI.
    /// </summary>
    IAsyncRelayCommand CancelCommand { get; }
}
