/*
 * Covers meeting scheduling, joining and unified search against the shared signed-in host. The
 * meeting test passes one created meeting through the meeting service, the calendar view model and
 * the join view model in turn. The search test seeds a collection and a drive file, sets the
 * search view model's term, and then polls. Setting the term is what starts the search, and no
 * awaitable command is involved.
 */
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Services.Models.Meetings;
using Selrodex.UnifiedClient.Services.Services.Graph;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;

namespace Selrodex.UnifiedClient.Tests;

/// <summary>Unified search (collections, SharePoint files, e-mails), the meetings calendar and joining from a link.</summary>
[Collection("app")]
public class MeetingAndSearchTests(AppHost app)
{
    [Fact]
    public async Task ScheduledMeetingIsOnTheCalendarOpensFromItsLinkAndLeavesTheCalendarWhenCancelled()
    {
        // Three days ahead at 10:00 local time, one hour long. The range from start.Date to the
        // next day therefore contains it.
        var start = DateTime.Today.AddDays(3).AddHours(10);
        var meeting = await app.Get<IMeetingService>().CreateMeetingAsync(new MeetingRequest { Topic = "Crane inspection", StartTime = start, EndTime = start.AddHours(1) });
        var calendar = app.Get<ICalendarViewModel>();
        await calendar.LoadEventsForDateRangeAsync(start.Date, start.Date.AddDays(1));
        Assert.Contains(calendar.Events, e => e.Subject == "Crane inspection");

        var join = app.Get<IJoinMeetingViewModel>();
        await join.SetMeetingCommand.ExecuteAsync(new SetMeetingParameters(meeting.Id, null));
        Assert.Equal("Crane inspection", join.Meeting.Topic);

        Assert.True(await app.Get<IMeetingService>().CancelMeetingAsync(meeting.Id));
        // The same range is loaded again after cancelling, so only the cancellation can explain
        // the meeting's absence.
        await calendar.LoadEventsForDateRangeAsync(start.Date, start.Date.AddDays(1));
        Assert.DoesNotContain(calendar.Events, e => e.Subject == "Crane inspection");
    }

    [Fact]
    public async Task UnknownMeetingLinkIsReportedNotFound()
    {
        var join = app.Get<IJoinMeetingViewModel>();
        var codes = new List<JoinMeetingNotificationCodeDM>();
        // Every notification code is collected. An unknown id must raise MeetingNotFound and must
        // not also raise MeetingSet.
        join.NotificationRaised += a => codes.Add(a.Code);
        await join.SetMeetingCommand.ExecuteAsync(new SetMeetingParameters("no-such-meeting", null));
        Assert.Contains(JoinMeetingNotificationCodeDM.MeetingNotFound, codes);
        Assert.DoesNotContain(JoinMeetingNotificationCodeDM.MeetingSet, codes);
    }

    [Fact]
    public async Task SearchFindsACollectionASharePointFileAndAnEmail()
    {
        await app.Get<IKnowledgeCollectionWebProvider>().CreateKnowledgeCollectionAsync(new KnowledgeCollection { Name = "Diego's hydraulics" });
        // The file's name carries the search term, and its three bytes of content play no part in
        // the match.
        await app.Get<IGraphDriveWebProvider>().UploadLargeFileAsync("Pump 7 schematic from Diego.pdf", "Search", [1, 2, 3], null, new Progress<long>());
        var search = app.Get<ISearchViewModel>();
        search.SearchTerm = "Diego";
        // Polls at most 100 times 50 ms until the search is idle and each of the three result
        // groups has entries, since each group fills on its own.
        for (var i = 0; i < 100 && (search.IsBusy || search.KnowledgeCollections.Entries.Count == 0 || search.Drive.Entries.Count == 0 || search.Emails.Entries.Count == 0); i++) await Task.Delay(50);

        Assert.Contains(search.KnowledgeCollections.Entries, c => c.Name == "Diego's hydraulics");
        Assert.Contains(search.Drive.Entries, f => f.Name == "Pump 7 schematic from Diego.pdf");
        // The e-mail is not seeded by this test, so it must already be in the backend's mailbox
        // data with this subject and sender.
        Assert.Contains(search.Emails.Entries, e => e.Subject == "Hydraulic pressure readings from pump 7" && e.From == "diego.siciliani@contoso.example");

        // Searching on, as typing in the search box does, reads the mailbox again.
        search.SearchTerm = "pressure readings";
        // Only the e-mail group is awaited here, because the new term is checked against the
        // mailbox alone.
        for (var i = 0; i < 100 && (search.IsBusy || search.Emails.Entries.Count == 0); i++) await Task.Delay(50);
        Assert.Contains(search.Emails.Entries, e => e.Subject == "Hydraulic pressure readings from pump 7");
    }
}
