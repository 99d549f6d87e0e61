using Selrodex.UnifiedClient.PlatformInterfaces;

namespace Selrodex.UnifiedClient.Services;

using System.Linq.Expressions;
using Messages;
using Microsoft.Extensions.Logging;
using Models.Calendar;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.ComponentModel;
using Utility.Extensions;

/// <seealso cref="Selrodex.UnifiedClient.Services.ServiceBase{Selrodex.UnifiedClient.Services.CalendarNotificationCode}" />
/// <seealso cref="Selrodex.UnifiedClient.Services.ICalendarService" />
public partial class CalendarService : ServiceBase<CalendarNotificationCode>, ICalendarService
{
    /// <summary>
    /// The provider for the Microsoft Graph calendar
    /// </summary>
    private readonly IGraphCalendarProvider _graphCalendarProvider;
    
    /// <summary>
    /// The provider for calendar with azure service bus for scheduled meetings
    /// </summary>
    private readonly IMeetingsCalendarProvider _meetingsCalendarProvider;
    
    /// <summary>
    /// The image service
    /// </summary>
    private readonly IImageService _imageService;
    
    /// <summary>
    /// The identity service
    /// </summary>
    private readonly IIdentityService _identityService;
    
    /// <summary>
    /// The authentication service
    /// </summary>
    private readonly IAuthService _authService;
    
    /// <summary>
    /// The application configuration service
    /// </summary>
    private readonly IAppConfigurationService _appConfigurationService;
    
    /// <summary>
    /// The logger
    /// </summary>
    private readonly ILogger<CalendarService> _logger;

    /// <summary>
    /// Cancellation token source for loading calendar events
    /// </summary>
    private CancellationTokenSource _cancellationTokenLogin;

    /// <summary>
    /// Occurs when a calendar event is updated.
    /// </summary>
    public event EventHandler<CalendarEvent> EventUpdated;

    /// <summary>
    /// The scheduled meetings enabled state
    /// </summary>
    private bool _scheduledMeetingsEnabled;

    /// <summary>
    /// Gets the events.
    /// </summary>
    [ObservableProperty] private CalendarEventList _events = new();

    /// <summary>
    /// Gets the state.
    /// </summary>
    /// <value>
    /// The state.
    /// </value>
    [ObservableProperty] private CalendarServiceState _state;

    /// <summary>
    /// Gets the last result.
    /// </summary>
    /// <value>
    /// The last result.
    /// </value>
    [ObservableProperty] private CalendarNotificationCode _lastResult;

    ///<summary>
    ///Gets the meeting ids whose Graph events are left out of the combined events
    ///</summary>
    [ObservableProperty] private IList<string> _graphEventMeetingFilter = new List<string>();

    /// <summary>
    /// Initializes a new instance of the <see cref="CalendarService" /> class.
    /// </summary>
    /// <param name="baseServices">The base services.</param>
    /// <param name="graphCalendarProvider">The graph calendar provider.</param>
    /// <param name="meetingsCalendarProvider">The meetings calendar provider.</param>
    /// <param name="imageService">The image service.</param>
    /// <param name="identityService">The identity service.</param>
    /// <param name="authService">The authentication service.</param>
    /// <param name="appConfigurationService">The application configuration service.</param>
    /// <param name="logger">The logger.</param>
    public CalendarService(IBaseServices baseServices,
        IGraphCalendarProvider graphCalendarProvider,
        IMeetingsCalendarProvider meetingsCalendarProvider,
        IImageService imageService,
        IIdentityService identityService,
        IAuthService authService,
        IAppConfigurationService appConfigurationService,
        ILogger<CalendarService> logger)
        : base(baseServices)
    {
        State = CalendarServiceState.Initializing;
        LastResult = CalendarNotificationCode.Success;

        _graphCalendarProvider = graphCalendarProvider;
        _meetingsCalendarProvider = meetingsCalendarProvider;
        _imageService = imageService;
        _identityService = identityService;
        _authService = authService;
        _appConfigurationService = appConfigurationService;
        _logger = logger;
        _cancellationTokenLogin = new CancellationTokenSource();

        RegisterEvents();

        _identityService.RegisterPropertyChangedCallback(s => s.Identities,
            () => { OnPropertyChanged(nameof(IsCalendarEnabled)); });

        logger.LogInformation("CalendarService: initialized");
    }

    /// <summary>
    /// Gets a value indicating whether calendar is enabled.
    /// </summary>
    /// <value>
    /// <c>true</c> if calendar is enabled; otherwise, <c>false</c>.
    /// </value>
    public virtual bool IsCalendarEnabled => _identityService.IsAuthorizedForScopes(IdentityType.Microsoft, new[] { "Calendars.Read" })
        || _scheduledMeetingsEnabled;

    /// <summary>
    /// Registers the events.
    /// </summary>
    private void RegisterEvents()
    {
        // Register messages
        MessengerService.Register<ImageMessage>(this, HandleImageMessage);
        MessengerService.Register<AppConfigurationMessage>(this,
            async (s, message) => { await HandleAppConfigurationMessage(message); });
    }

    /// <summary>
    /// Cancels this instance.
    /// </summary>
    public void Cancel()
    {
        if (!_cancellationTokenLogin.IsCancellationRequested)
        {
            _cancellationTokenLogin.Cancel();
        }
    }

    /// <summary>
    /// Handles the image message.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="message">The message.</param>
    private void HandleImageMessage(object sender, ImageMessage message)
    {
        if (message.Type == ImageMessageType.GotProfilePicture)
        {
            foreach (var calEvent in Events)
            {
                if (calEvent.AvatarParticipant != null &&
                    calEvent.AvatarParticipant.Email.Equals(message.Item.Id, StringComparison.OrdinalIgnoreCase))
                {
                    calEvent.AvatarParticipant.ProfilePicture = message.Item.Image;
                    EventUpdated?.Invoke(this, calEvent);
                }
            }
        }
    }

    /// <summary>
    /// Loads the events for date range asynchronous.
    /// </summary>
    /// <param name="startDate">The start date.</param>
    /// <param name="endDate">The end date.</param>
    public async Task LoadEventsForDateRangeAsync(DateTime startDate, DateTime endDate)
    {
        State = CalendarServiceState.GettingCalendar;
        try
        {
            if (!IsCalendarEnabled)
            {
                _logger.LogError("LoadEventsForDateRangeAsync: Calendar access is disabled");
                LastResult = CalendarNotificationCode.CalendarDisabled;
                Events = new CalendarEventList();
                State = CalendarServiceState.Idle;
                return;
            }

            if (!_authService.IsLoggedIn)
            {
                _logger.LogError("LoadEventsForDateRangeAsync: user not logged in yet");
                LastResult = CalendarNotificationCode.UserNotLoggedIn;
                Events = new CalendarEventList();
                State = CalendarServiceState.Idle;
                return;
            }

            if (startDate > endDate)
            {
                _logger.LogError("LoadEventsForDateRangeAsync: invalid date range {start} - {end}", startDate, endDate);
                LastResult = CalendarNotificationCode.InvalidDateRange;
                Events = new CalendarEventList();
                State = CalendarServiceState.Idle;
                return;
            }

            // get the cancellation token
            _cancellationTokenLogin = new CancellationTokenSource();

            var graphTask = _graphCalendarProvider.GetCalendarEventsAsync(startDate, endDate, _cancellationTokenLogin.Token);
            var meetingsTask = _meetingsCalendarProvider.GetCalendarEventsAsync(startDate, endDate, _cancellationTokenLogin.Token);

            // wait for both tasks to complete
            await Task.WhenAll(graphTask, meetingsTask);

            // combine the meetings and graph events
            var combinedEvents = meetingsTask.Result;
            foreach (var graphEvent in graphTask.Result)
            {
                if (!GraphEventMeetingFilter.Contains(graphEvent.MeetingId) &&
                    !combinedEvents.Exists(e => e.MeetingId == graphEvent.MeetingId && e.Start == graphEvent.Start) ||
                    string.IsNullOrEmpty(graphEvent.MeetingId))
                {
                    combinedEvents.Add(graphEvent);
                }
            }

            if (combinedEvents != null)
            {
                foreach (var icsEvent in combinedEvents)
                {
                    GetAvatarParticipant(icsEvent);
                }

                // sort the events
                combinedEvents.Sort((a, b) => DateTime.Compare(a.Start, b.Start));
                Events = combinedEvents;
            }

            if (_graphCalendarProvider.LastResult == CalendarNotificationCode.Success
                || _meetingsCalendarProvider.LastResult == CalendarNotificationCode.Success)
            {
                LastResult = CalendarNotificationCode.Success;
            }
            else
            {
                // neither provider succeeded
                _logger.LogError("LoadEventsForDateRangeAsync neither provider succeded. Graph: {graphResult}, Meetings: {meetingsResult}",
                    _graphCalendarProvider.LastResult,
                    _meetingsCalendarProvider.LastResult);

                LastResult = CalendarNotificationCode.ErrorGettingCalendar;
                NotificationHelper.RaiseError(LastResult);
            }
        }
        catch (TaskCanceledException ex)
        {
            _logger.LogError(ex, "LoadEventsForDateRangeAsync task canceled exception: {Message}", ex.Message);
            LastResult = CalendarNotificationCode.ErrorGettingCalendar;
            Events = new CalendarEventList();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "LoadEventsForDateRangeAsync exception: {Message}", ex.Message);
            LastResult = CalendarNotificationCode.ErrorGettingCalendar;
            Events = new CalendarEventList();
            NotificationHelper.RaiseError(CalendarNotificationCode.ErrorGettingCalendar);
        }

        State = CalendarServiceState.Idle;
    }

    /// <summary>
    /// Gets the avatar participant.
    /// </summary>
    /// <param name="ev">The ev.</param>
    private void GetAvatarParticipant(CalendarEvent ev)
    {
        if (_authService.User != null)
        {
            // if not organizer, set organizer as avatar
            if (!ev.Organizer.Email.Equals(_authService.User.Email, StringComparison.OrdinalIgnoreCase))
            {
                ev.AvatarParticipant = ev.Organizer;
            }
            else
            {
                // if the user is the organizer, use a participant other than the user
                var participant =
                    ev.Participants.Find(part => part.Email?.Equals(_authService.User.Email, StringComparison.OrdinalIgnoreCase) == false);

                if (participant != null)
                {
                    ev.AvatarParticipant = participant;
                }
            }

            if (ev.AvatarParticipant is { IsGuest: false })
            {
                ev.AvatarParticipant.ProfilePicture =
                    _imageService.GetContactProfilePicture(ev.AvatarParticipant.Email);
            }
        }
    }

    /// <summary>
    /// Handles the application configuration message.
    /// </summary>
    /// <param name="message">The message.</param>
    private async Task HandleAppConfigurationMessage(AppConfigurationMessage message)
    {
        if (message.Type == AppConfigurationMessageType.Configured
            || message.Type == AppConfigurationMessageType.Update)
        {
            _scheduledMeetingsEnabled = await _appConfigurationService.IsEnabledAsync("ScheduleMeetings");
        }
        else
        {
            _scheduledMeetingsEnabled = false;
        }

        OnPropertyChanged(nameof(IsCalendarEnabled));
    }
}
