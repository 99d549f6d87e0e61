using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using Selrodex.UnifiedClient.ViewModels.Models.KnowledgeCollection;

namespace Selrodex.UnifiedClient.Tests;

/// <summary>Job 12, the managed metadata of a collection item: its categories and tags, and their copy to another item.</summary>
[Collection("app")]
public class ManagedMetadataTests(AppHost app)
{
    [Fact]
    public async Task CategoryValuesAndTagsOfAnImageAreSavedAndCopied()
    {
        var provider = app.Get<IKnowledgeCollectionWebProvider>();
        var collection = (await provider.CreateKnowledgeCollectionAsync(new KnowledgeCollection { Name = "Valve survey" })).ResultObj;
        var image = (await provider.CreateKnowledgeCollectionItemAsync(collection.Id, new ImageKnowledgeItem { Name = "valve.png", DriveId = "valve-drive-item" })).ResultObj;
        await app.Get<IKnowledgeCollectionService>().GetKnowledgeCollectionAsync(collection.Id);

        var categories = app.Get<IKnowledgeCollectionManagedMetadataCategoriesViewModel>();
        categories.CurrentKnowledgeCollectionId = collection.Id;
        categories.CurrentKnowledgeItemId = image.Id;
        var equipment = (await categories.SearchForMetadataCategoryValuesAsync(new("Val", ["3f0e8a52-1c2d-4b6e-9a10-5d6c7b8a9e01"]), default)).Single();
        Assert.Equal("Valve", equipment.Name);
        await categories.UpdateMetadataCategoryValueCommand.ExecuteAsync(new UpdateMetadataCategoryValuesArgsDM { AffectedCategoryValue = equipment, Adding = true });

        var tags = app.Get<IKnowledgeCollectionManagedMetadataTagsViewModel>();
        tags.CurrentKnowledgeCollectionId = collection.Id;
        tags.CurrentKnowledgeItemId = image.Id;
        await tags.UpdateMetadataTagCommand.ExecuteAsync(new UpdateMetadataTagsArgsDM { AffectedTag = new ManagedMetadataTagDM { Name = "corrosion" }, Adding = true });

        await categories.RefreshMetadataCategoriesCommand.ExecuteAsync(null);
        await tags.RefreshMetadataTagsCommand.ExecuteAsync(null);
        Assert.Contains(categories.MetadataCategories.Single(c => c.Name == "Equipment").Values, v => v.Name == "Valve");
        Assert.Contains(tags.MetadataTags, t => t.Name == "corrosion");

        var copy = (await provider.CreateKnowledgeCollectionItemAsync(collection.Id, new ImageKnowledgeItem { Name = "valve annotated.png", DriveId = "valve-copy-item" })).ResultObj;
        await provider.CopyManagedMetadataAsync(collection.Id, copy.Id, image.Id, includeTags: true, includeCategories: true);
        Assert.Contains((await provider.GetManagedTagsAsync(collection.Id, copy.Id))!, t => t.Name == "corrosion");
        Assert.Contains((await provider.GetManagedCategoriesAsync(collection.Id, copy.Id)).Single(c => c.Name == "Equipment").Values, v => v.Name == "Valve");
    }
}
