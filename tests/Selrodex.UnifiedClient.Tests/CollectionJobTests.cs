/*
 * Checks two collection features end to end. A report generated from the collection details screen
 * must land in the collection as a PDF file item, and Ida document sources must be refused while
 * unlicensed. A second class builds its own host that is not signed in. It shows the timeline
 * screen filling in once sign-in brings the feature flags, after the collection was already set.
 */
using AutoMapper;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using Selrodex.UnifiedClient.ViewModels;

namespace Selrodex.UnifiedClient.Tests;

/// <summary>The collection report, and the licence-gated Ida knowledge sources.</summary>
[Collection("app")]
public class CollectionJobTests(AppHost app)
{
    [Fact]
    public async Task ReportIsGeneratedAsAPdfInTheCollection()
    {
        // The collection is created through the provider, then found through the list view model's
        // search, so the details screen receives the list's own model of it.
        var created = (await app.Get<IKnowledgeCollectionWebProvider>().CreateKnowledgeCollectionAsync(new KnowledgeCollection { Name = "Hoist report" })).ResultObj;
        var list = app.Get<IKnowledgeCollectionsViewModel>();
        list.SearchTerm = "Hoist report";
        await list.SearchCollectionsCommand.ExecuteAsync(null);
        var details = app.Get<IKnowledgeCollectionDetailsViewModel>();
        details.SetCurrentKnowledgeCollectionCommand.Execute(Assert.Single(list.FilteredKnowledgeCollections!));
        // Polls at most 100 times 50 ms, about five seconds, for the details screen to allow
        // uploads before the report command is checked.
        for (var i = 0; i < 100 && !details.CanUpload; i++) await Task.Delay(50);

        Assert.True(details.GenerateReportCommand.CanExecute("Selrodex"));
        await details.GenerateReportCommand.ExecuteAsync("Selrodex");
        // Single requires the report to be the only item, which holds because the collection was
        // just created empty.
        var item = Assert.IsType<FileKnowledgeItem>(Assert.Single((await app.Get<IKnowledgeCollectionService>().GetKnowledgeCollectionAsync(created.Id))!.Items));
        Assert.Equal("application/pdf", item.ContentType);
        Assert.EndsWith(".pdf", item.Name);
        // Once the awaited command has finished, the in-progress flag must be cleared.
        Assert.False(details.ReportInProgress);
    }

    [Fact]
    public async Task IdaKnowledgeSourcesStopAtTheLicenceGate()
    {
        var sources = app.Get<IIdaDocumentSourceService>();
        var source = new IdaBlobDocumentSource { Id = "src-1", Name = "Manuals", Endpoint = "https://blob.example/manuals", Key = "key" };
        // The gate shows in both calls: creating a source returns null and indexing returns false,
        // and the effective sources never gain it.
        Assert.Null(await sources.CreateSourceAsync(source));
        Assert.False(await sources.IndexSourceAsync(source));
        Assert.DoesNotContain(sources.EffectiveSources, s => s.Name == "Manuals");
    }
}

/// <summary>A collection's timeline opened by its address: the collection may load before the feature flags, with a host of its own that signs in later.</summary>
public class CollectionTimelineTests
{
    [Fact]
    public async Task TimelineShowsFileItemsOnceTheFeatureFlagsArriveAfterTheCollection()
    {
        // With SignIn false, InitializeAsync returns before logging in, so no feature flags are
        // loaded yet.
        var fresh = new AppHost { SignIn = false };
        await fresh.InitializeAsync();
        // The collection is there before the flags: the upload-files flag is not yet loaded, so its file is left out for now.
        var timeline = fresh.Get<IKnowledgeCollectionTimelineViewModel>();
        timeline.SetCurrentKnowledgeCollectionCommand.Execute(fresh.Get<IMapper>().Map<KnowledgeCollectionDM>(
            new KnowledgeCollection { Name = "Gearbox", Items = [new FileKnowledgeItem { Name = "manual.pdf", ContentType = "application/pdf" }] }));
        for (var i = 0; i < 100 && timeline.IsBusy; i++) await Task.Delay(50);
        Assert.Empty(timeline.TimelineEntries);

        // The wait is registered before LoginAsync so that the Configured message cannot be sent
        // before anyone listens for it.
        var configured = fresh.MessageAsync<AppConfigurationMessage>(m => m.Type == AppConfigurationMessageType.Configured);
        await fresh.Get<IAuthService>().LoginAsync();
        await configured;
        for (var i = 0; i < 100 && timeline.TimelineEntries.Count == 0; i++) await Task.Delay(50);
        // After configuration the timeline rebuilds into exactly one entry holding the single file
        // item.
        Assert.IsType<FileKnowledgeItemDM>(Assert.Single(Assert.Single(timeline.TimelineEntries).Items));
        // This host is not a collection fixture, so nothing else disposes it. DisposeAsync waits
        // for the app's requests to go quiet before stopping the backend.
        await fresh.DisposeAsync();
    }
}
