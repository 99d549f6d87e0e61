/*
 * Mirrors the call service's active-call flag, the chat service's unread count and the calendar
 * service's enabled flag into observable menu properties through one-way bindings set up in the
 * constructor. It also listens on the messenger for app-configuration messages and answers each
 * with a completed notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;

namespace Selrodex.UnifiedClient.ViewModels;
public partial class NavMenuViewModel : ViewModelBase<NavMenuNotificationCode>, INavMenuViewModel
{
    private readonly IChatService _chatService;
    private readonly ICallService _callService;
    private readonly IMessengerService _messengerService;
    private readonly ICalendarService _calendarService;

    [ObservableProperty]
    private bool _isCallActive;

    [ObservableProperty]
    private int _totalNewMessageCount;

    /// <summary>
    /// Starts as true, so the calendar entry shows until the calendar service's flag says
    /// otherwise.
    /// </summary>
    [ObservableProperty]
    private bool _showCalendar = true;


    public NavMenuViewModel(IChatService chatService,
        ICallService callService,
        IMessengerService messengerService,
        ICalendarService calendarService)
    {
        _chatService = chatService;
        _callService = callService;
        _messengerService = messengerService;
        _calendarService = calendarService;

        // Each one-way binding copies a service property into the matching view-model property,
        // and nothing is written back to the services.
        this.Bind(vm => vm.IsCallActive, _callService, s => s.IsCallActive, BindingMode.OneWay);
        this.Bind(vm => vm.TotalNewMessageCount, _chatService, s => s.TotalNewMessageCount, BindingMode.OneWay);
        this.Bind(vm => vm.ShowCalendar, _calendarService, cs => cs.IsCalendarEnabled, BindingMode.OneWay);

        RegisterEvents();
    }

    private void RegisterEvents()
    {
        _messengerService.Register<AppConfigurationMessage>(this, HandleAppConfigMessage);
    }

    private void HandleAppConfigMessage(object recipient, AppConfigurationMessage message)
    {
        // The message contents are not read, so every configuration message raises this same code.
        NotificationHelper.Raise(NotificationSeverity.Completed, NavMenuNotificationCode.CollectionsTermUpdated);
    }
}
