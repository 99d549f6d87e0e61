using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

namespace Selrodex.UnifiedClient.Tests;

/// <summary>Job 11, the collection report, and job 32, the licence-gated Ida knowledge sources.</summary>
[Collection("app")]
public class CollectionJobTests(AppHost app)
{
    [Fact]
    public async Task ReportIsGeneratedAsAPdfInTheCollection()
    {
        var created = (await app.Get<IKnowledgeCollectionWebProvider>().CreateKnowledgeCollectionAsync(new KnowledgeCollection { Name = "Hoist report" })).ResultObj;
        var list = app.Get<IKnowledgeCollectionsViewModel>();
        list.SearchTerm = "Hoist report";
        await list.SearchCollectionsCommand.ExecuteAsync(null);
        var details = app.Get<IKnowledgeCollectionDetailsViewModel>();
        details.SetCurrentKnowledgeCollectionCommand.Execute(Assert.Single(list.FilteredKnowledgeCollections!));
        for (var i = 0; i < 100 && !details.CanUpload; i++) await Task.Delay(50);

        Assert.True(details.GenerateReportCommand.CanExecute("Selrodex"));
        await details.GenerateReportCommand.ExecuteAsync("Selrodex");
        var item = Assert.IsType<FileKnowledgeItem>(Assert.Single((await app.Get<IKnowledgeCollectionService>().GetKnowledgeCollectionAsync(created.Id))!.Items));
        Assert.Equal("application/pdf", item.ContentType);
        Assert.EndsWith(".pdf", item.Name);
        Assert.False(details.ReportInProgress);
    }

    [Fact]
    public async Task IdaKnowledgeSourcesStopAtTheLicenceGate()
    {
        var sources = app.Get<IIdaDocumentSourceService>();
        var source = new IdaBlobDocumentSource { Id = "src-1", Name = "Manuals", Endpoint = "https://blob.example/manuals", Key = "key" };
        Assert.Null(await sources.CreateSourceAsync(source));
        Assert.False(await sources.IndexSourceAsync(source));
        Assert.DoesNotContain(sources.EffectiveSources, s => s.Name == "Manuals");
    }
}
