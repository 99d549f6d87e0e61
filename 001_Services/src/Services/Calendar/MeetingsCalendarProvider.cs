/*
 * Builds calendar entries from the app's own scheduled meetings rather than from an external
 * calendar. GetCalendarEventsAsync checks the ScheduleMeetings feature flag, queries meetings in
 * the range, drops cancelled ones and converts the rest concurrently through
 * ConvertMeetingToEvent. Each conversion resolves user participants in one GetUsersAsync lookup
 * and maps email and SMS participants to guest entries. The outcome of each fetch is stored in the
 * observable LastResult, as in the other calendar provider.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Services.Models.Calendar;
using Selrodex.UnifiedClient.Services.Models.Meetings;
using Microsoft.Extensions.Logging;
using System;

namespace Selrodex.UnifiedClient.Services;

public partial class MeetingsCalendarProvider : ObservableObject, IMeetingsCalendarProvider
{
    /// <summary>
    /// Generated into an observable LastResult property and set at the end of every fetch.
    /// </summary>
    [ObservableProperty]
    private CalendarNotificationCode _lastResult;

    private readonly IMeetingService _meetingService;
    private readonly IUserService _userService;
    private readonly IAppConfigurationService _appConfiurationService;
    private readonly ILogger<MeetingsCalendarProvider> _logger;

    public MeetingsCalendarProvider(IMeetingService meetingService, IUserService userService, IAppConfigurationService appConfigurationService, ILogger<MeetingsCalendarProvider> logger)
    {
        _meetingService = meetingService;
        _userService = userService;
        _appConfiurationService = appConfigurationService;
        _logger = logger;
    }

    public async Task<CalendarEventList> GetCalendarEventsAsync(DateTime startDate, DateTime endDate, CancellationToken cancellationToken)
    {
        var result = CalendarNotificationCode.Success;
        var events = new CalendarEventList();

        // The feature flag is read on every call, so turning it off makes later fetches return an
        // empty list with CalendarDisabled.
        if (await _appConfiurationService.IsEnabledAsync("ScheduleMeetings"))
        {
            try
            {
                var meetings = await _meetingService.QueryMeetingsAsync(startDate, endDate, cancellationToken);
                // A null meeting list leaves readyMeetings null, so an empty list is returned with
                // Success.
                var readyMeetings = meetings?.Where(m => m.Cancelled == false).ToList();
                if (readyMeetings != null)
                {
                    var tasks = new List<Task<CalendarEvent>>();
                    // All conversions start before any is awaited, so the user lookups for
                    // different meetings run at the same time.
                    readyMeetings.ForEach(m => tasks.Add(ConvertMeetingToEvent(m, cancellationToken)));
                    await Task.WhenAll(tasks);
                    // Tasks are read in the order of readyMeetings, so events keep the service's
                    // meeting order. Null results, meaning meetings without both times, are
                    // dropped here.
                    tasks.ForEach(task =>
                    {
                        if (task.Result != null)
                            events.Add(task.Result);
                    });
                }
            }
            catch (Exception ex)
            {
                // If any conversion throws, WhenAll rethrows before anything is added, so the list
                // comes back empty with ErrorGettingCalendar.
                _logger.LogError(ex, "GetCalendarEventsAsync: Failed to get meeting events");
                result = CalendarNotificationCode.ErrorGettingCalendar;
            }
        }
        else
        {
            result = CalendarNotificationCode.CalendarDisabled;
        }
        LastResult = result;

        return events;
    }

    /// <summary>
    /// Returns null unless both start and end times are set; the caller filters out those nulls.
    /// </summary>
    private async Task<CalendarEvent> ConvertMeetingToEvent(Meeting meeting, CancellationToken cancellationToken)
    {
        if (meeting.StartTime.HasValue && meeting.EndTime.HasValue)
        {
            // The owner id is always looked up, even when the participant list is null, so the
            // lookup always has at least one id.
            var userIds = new List<string> { meeting.OwnerId };
            if (meeting.Participants != null)
            {
                foreach (var userParticipant in meeting.Participants.OfType<UserParticipant>())
                {
                    userIds.Add(userParticipant.UserId);
                }
            }

            var viewableUsers = await _userService.GetUsersAsync(null, userIds, cancellationToken);
            var organizer = new CalendarPerson();
            var people = new CalendarPersonList();
            if (meeting.Participants != null)
            {
                foreach (var participant in meeting.Participants)
                {
                    switch (participant)
                    {
                        case UserParticipant userParticipant:
                            // Participants that the user lookup did not return fall back to the
                            // name and email stored on the participant.
                            var viewableUser = viewableUsers.Find(u => u.Id == userParticipant.UserId);
                            if (viewableUser != null)
                            {
                                var person = new CalendarPerson(viewableUser.Name, viewableUser.Email ?? string.Empty);
                                // The organizer is filled only when the owner also appears as a
                                // resolved user participant; otherwise it stays an empty
                                // CalendarPerson.
                                if (userParticipant.UserId == meeting.OwnerId)
                                {
                                    organizer = person;
                                }
                                people.Add(person);
                            }
                            else
                            {
                                people.Add(new CalendarPerson(userParticipant.Name ?? string.Empty, userParticipant.Email ?? string.Empty));
                            }
                            break;

                        case EmailParticipant emailParticipant:
                            // Guests have no account, so their email or phone number serves as the
                            // display name, and IsGuest marks them. Participant types not matched
                            // here are left out.
                            people.Add(new CalendarPerson { Name = emailParticipant.Email, IsGuest = true });
                            break;

                        case SmsParticipant smsParticipant:
                            people.Add(new CalendarPerson { Name = smsParticipant.PhoneNumber, IsGuest = true });
                            break;
                    }
                }
            }
            // The join URL fills both the location and join-link slots, and the meeting id doubles
            // as the event's meeting id. These events are never marked recurring.
            return new CalendarEvent(meeting.Id, meeting.Topic, meeting.Message ?? string.Empty, meeting.JoinUrl, meeting.JoinUrl, meeting.Id, meeting.StartTime.Value.DateTime, meeting.EndTime.Value.DateTime, organizer, people, false);
        }
        return null;
    }
}
