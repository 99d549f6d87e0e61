using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.Meetings;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels;

public partial class CalendarViewModel : ViewModelBase, ICalendarViewModel
{
    [ObservableProperty]
    private CalendarEventDMList _events = new CalendarEventDMList();

    [ObservableProperty]
    private bool _showCalendar = true;

    private readonly ICalendarService _calendarService;

    private readonly IMeetingService _meetingService;

    private readonly IMapper _mapper;

    private readonly IMessengerService _messengerService;

    private bool disposedValue;

    private DateTime lastStartDate = DateTime.MinValue;
    private DateTime lastEndDate = DateTime.MinValue;
    private bool loadWhenEnabled;

    public CalendarViewModel(ICalendarService calendarService, IIdentityService identityService, IMeetingService meetingService, IMapper mapper, IMessengerService messengerService)
    {
        _calendarService = calendarService;
        _meetingService = meetingService;
        _mapper = mapper;
        _messengerService = messengerService;

        _calendarService.RegisterPropertyChangedCallback(nameof(ICalendarService.Events), HandleEventsChanged);
        _calendarService.RegisterPropertyChangedCallback(nameof(ICalendarService.IsCalendarEnabled), () =>
        {
            ShowCalendar = _calendarService.IsCalendarEnabled;
            if (ShowCalendar && loadWhenEnabled)
            {
                loadWhenEnabled = false;
                LoadEventsForDateRangeAsync(lastStartDate, lastEndDate);
            }
        });
        identityService.RegisterPropertyChangedCallback(nameof(IIdentityService.Identities), () =>
        {
            // If last call was not a success, try it again when the identity is changed
            if ((_calendarService.LastResult == CalendarNotificationCode.Error))
            {
                LoadEventsForDateRangeAsync(lastStartDate, lastEndDate);
            }
        });
        _meetingService.NotificationRaised += OnMeetingNotificationRaised;
    }

    public async Task LoadEventsForDateRangeAsync(DateTime startDate, DateTime endDate)
    {
        // Before the app configuration says whether the calendar is enabled, the range is loaded once it does.
        if (!_calendarService.IsCalendarEnabled || _messengerService.GetLast<AppConfigurationMessage>() is null or { Type: AppConfigurationMessageType.Reset })
        {
            (lastStartDate, lastEndDate, loadWhenEnabled) = (startDate, endDate, true);
            return;
        }

        // Clear Events to give indication of service call to load calendar events
        IsBusy = true;
        Events.Clear();
        OnPropertyChanged(nameof(Events));

        await _calendarService.LoadEventsForDateRangeAsync(startDate, endDate);
        lastStartDate = startDate;
        lastEndDate = endDate;
        IsBusy = false;
    }

    private bool IsWithinEventsDateRange(DateTimeOffset? date)
    {
        return date.HasValue && date >= lastStartDate && date <= lastEndDate;
    }

    private void OnMeetingNotificationRaised(NotificationArgs<MeetingNotificationCode, object?> args)
    {
        // Refresh events if the current events contain updated events
        switch (args.Code)
        {
            case MeetingNotificationCode.Cancelled:
            case MeetingNotificationCode.Updated:
            case MeetingNotificationCode.Created:
                if (args.Payload is MeetingNotificationArgs meetingNotificationArgs)
                {
                    bool oldMeetingInRange = IsWithinEventsDateRange(meetingNotificationArgs.OldMeeting?.StartTime);
                    bool newMeetingInRange = IsWithinEventsDateRange(meetingNotificationArgs.NewMeeting?.StartTime);

                    if (oldMeetingInRange || newMeetingInRange)
                    {
                        LoadEventsForDateRangeAsync(lastStartDate, lastEndDate);

                        // Saving the meeting id when the on sight id has changed; When the on sight id changes, we lose the connection to the meeting from the calendar event if one exists so adding this ensures we keep our meetings consistent
                        if (!string.IsNullOrEmpty(meetingNotificationArgs.OldMeeting?.Id))
                            _calendarService.GraphEventMeetingFilter.Add(meetingNotificationArgs.OldMeeting.Id);
                    }
                }

                break;
        }
    }

    private void HandleEventsChanged()
    {
        Events = _mapper.Map<CalendarEventDMList>(_calendarService.Events);
    }

    #region Dispose

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                _meetingService.NotificationRaised -= OnMeetingNotificationRaised;
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    #endregion Dispose
}
