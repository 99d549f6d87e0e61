/*
 * Reads the signed-in user's calendar from Microsoft Graph for a date range and turns each
 * non-cancelled event into a CalendarEvent. GetCalendarEventsAsync first checks that the
 * Calendars.Read scope is granted, then pages through the calendar view ten events at a time and
 * passes each item to CreateEvent. CreateEvent flattens the organizer, attendees, location, join
 * link and a trimmed text body. GetMeetingId and ExtractMeetingId then pull a meetingid query
 * value from the location or from a link in the body. Each fetch stores its outcome in the
 * observable LastResult, so listeners can tell success, a disabled calendar and a failed fetch
 * apart.
 */
using System.Collections.Specialized;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using Microsoft.Graph;
using Microsoft.Graph.Extensions;
using Selrodex.UnifiedClient.Services.Services.Graph;
using Selrodex.UnifiedClient.Services.Models.Calendar;

namespace Selrodex.UnifiedClient.Services;

public partial class GraphCalendarProvider : ObservableObject, IGraphCalendarProvider
{
    private readonly GraphServiceClient _graphClient;
    private readonly IIdentityService _identityService;
    private readonly ILogger<GraphCalendarProvider> _logger;

    /// <summary>
    /// The CommunityToolkit generator turns this field into a LastResult property that raises
    /// change notifications; it is set once at the end of every GetCalendarEventsAsync call.
    /// </summary>
    [ObservableProperty]
    private CalendarNotificationCode _lastResult;

    public GraphCalendarProvider(IGraphServiceClientFactory gscf, IIdentityService identityService, ILogger<GraphCalendarProvider> logger)
    {
        // Built with user credentials, so the calendar requests through Me act on the signed-in
        // account.
        _graphClient = gscf.GetClient(IGraphServiceClientFactory.ClientType.UserCredential);
        _identityService = identityService;
        _logger = logger;
    }

    /// <summary>
    /// Evaluated on every read, so granting or revoking the scope takes effect on the next fetch
    /// without rebuilding the provider.
    /// </summary>
    public bool IsCalendarEnabled { get { return _identityService.IsAuthorizedForScopes(IdentityType.Microsoft, new string[] { "Calendars.Read" }); } }

    public async Task<CalendarEventList> GetCalendarEventsAsync(DateTime startDate, DateTime endDate, CancellationToken cancellationToken)
    {
        var result = CalendarNotificationCode.Success;
        CalendarEventList events = new CalendarEventList();

        if (IsCalendarEnabled)
        { 
            try
            {
                _logger.LogInformation("GetCalendarEventsAsync: {startDate} - {endDate}", startDate, endDate);
                // The start and end are sent in round-trip ("o") form. The Prefer header asks
                // Graph for plain-text bodies, which the string searches in CreateEvent rely on.
                var options = new List<Option>
                {
                    new QueryOption("startDateTime", startDate.ToString("o")),
                    new QueryOption("endDateTime", endDate.ToString("o")),
                    new HeaderOption("Prefer", "outlook.body-content-type=\"text\"")
                };
                // Offset of the next page; it grows by 10 after each full page.
                int skip = 0;
                // If the client is null the request is null, the loop never runs, and an empty
                // list is returned with Success.
                var request = _graphClient?.Me.CalendarView.Request(options).Top(10);
                while (request != null)
                {
                    var havePage = await request.GetAsync(cancellationToken);
                    // A null page or a cancelled token ends paging early, keeping the events
                    // gathered so far.
                    if (havePage == null || cancellationToken.IsCancellationRequested)
                        break;
                    foreach (var eventItem in havePage)
                    {
                        // A null IsCancelled counts as not cancelled, so such events are kept.
                        if (!eventItem.IsCancelled.GetValueOrDefault())
                        {
                            events.Add(CreateEvent(eventItem));
                        }
                    }
                    // A short page means the view is exhausted. For 23 events the pages hold 10,
                    // 10 and 3 with skip 0, 10, 20, and the third page stops the loop. For exactly
                    // 20 events a third request returns 0 items and stops it.
                    if (havePage.Count < 10)
                        break;
                    skip += 10;
                    request = _graphClient?.Me.CalendarView.Request(options).Skip(skip).Top(10);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one in the middle of paging, keeps the events already
                // added and only changes the reported result.
                _logger.LogError(ex, "GetCalendarEventsAsync exception: {Message}", ex.Message);
                result = CalendarNotificationCode.ErrorGettingCalendar;
            }
        }
        else
        {
            result =  CalendarNotificationCode.CalendarDisabled;
        }
        LastResult = result;

        return events;
    }

    /// <summary>
    /// Missing Graph fields become empty strings or an empty CalendarPerson, so the CalendarEvent
    /// never receives null text for these values.
    /// </summary>
    private static CalendarEvent CreateEvent(Event ev)
    {
        // convert the Graph Event into a CalendarEvent
        var organizer = new CalendarPerson();
        if (ev.Organizer != null && ev.Organizer.EmailAddress != null)
        {
            organizer.Name = ev.Organizer.EmailAddress.Name ?? string.Empty;
            organizer.Email = ev.Organizer.EmailAddress.Address ?? string.Empty;
        }

        var people = new CalendarPersonList();
        if (ev.Attendees != null)
        {
            // Attendees without an email address are skipped rather than added as blank people.
            foreach (var emailAddress in ev.Attendees.Select(x => x.EmailAddress).Where(y => y != null))
            {
                var c = new CalendarPerson(emailAddress.Name ?? string.Empty, emailAddress.Address ?? string.Empty);
                people.Add(c);
            }
        }

        var location = ev.Location != null && ev.Location.DisplayName != null ? ev.Location.DisplayName : string.Empty;
        var joinUrl = ev.OnlineMeeting != null && ev.OnlineMeeting.JoinUrl != null ? ev.OnlineMeeting.JoinUrl : string.Empty;
        var body = ev.Body != null && !string.IsNullOrEmpty(ev.Body.Content) ? ev.Body.Content : string.Empty;

        // Example: a body of "Agenda\r\n____\r\nMicrosoft Teams Meeting..." is cut to
        // "Agenda\r\n____\r\n". TrimEnd then leaves "Agenda\r\n____", TrimEnd('_') leaves
        // "Agenda\r\n", and the final TrimEnd gives "Agenda".
        var index = body.IndexOf("Microsoft Teams Meeting", StringComparison.OrdinalIgnoreCase);
        if (index != -1)
        {
            // Remove the Microsoft Teams Meeting section as it gets in the Meeting Id parsing and it is never the Upto section of an SMR request in Teams 
            body = body.Substring(0, index).TrimEnd().TrimEnd('_');
        }
        body = body.TrimEnd();

        var meetingId = GetMeetingId(location, body);
        // A recurrence pattern marks a series master and a SeriesMasterId marks an occurrence, so
        // either one makes the event recurring.
        var isRecurringMeeting = ev.Recurrence != null || ev.SeriesMasterId != null;

        return new CalendarEvent(ev.Id, ev.Subject, body, location, joinUrl, meetingId, ev.Start.ToDateTime(), ev.End.ToDateTime(), organizer, people, isRecurringMeeting);
    }

    /// <summary>
    /// The location is tried first because it may itself be a join link. The body is searched only
    /// when the location yields nothing.
    /// </summary>
    private static string GetMeetingId(string location, string body)
    {
        string result = ExtractMeetingId(location);

        if (string.IsNullOrEmpty(result))
        {
            // find the string "join?meetingid=" and strip the surround data
            int startIndex = body.IndexOf("join?meetingid=", StringComparison.OrdinalIgnoreCase);
            if (startIndex != -1)
            {
                startIndex = body.LastIndexOf("https://", startIndex); // need to ensure we have the url coming from the right point in the body
                if (startIndex != -1)
                {
                    var endIndex = body.IndexOfAny([' ', '\r', '\n', '\t'], startIndex + 8); // URLs start with https:// no point searching for whitespace until we are passed the length of it. Bit of a performance improvemnet.
                    string url = endIndex == -1 ? body[startIndex..] : body.Substring(startIndex, endIndex - startIndex); // if there is no whitespace then take the rest of the string
                    body = url;
                    result = ExtractMeetingId(body);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Text that is not an absolute URI makes the Uri constructor throw. The catch turns this into
    /// an empty collection, so the method returns an empty string instead of failing.
    /// </summary>
    private static string ExtractMeetingId(string url)
    {
        NameValueCollection queryParameters;
        try
        {
            Uri uri = new(url);
            queryParameters = System.Web.HttpUtility.ParseQueryString(uri.Query);
        }
        catch
        {
            queryParameters = new NameValueCollection();
        }

        return queryParameters.Get("meetingid") ?? string.Empty;
    }
}
