/*
 * Follows one image item through the managed metadata view models. A category value found by
 * search and a free tag are added, read back after a refresh, then checked on an annotated copy
 * made through the camera service. The categories and tags view models act on the collection and
 * item ids set on them, so both ids are assigned before any command runs. The copy is detected
 * through the collection service's notification, and both items are finally checked directly
 * through the web provider.
 */
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Camera;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using Selrodex.UnifiedClient.ViewModels.Models.KnowledgeCollection;

namespace Selrodex.UnifiedClient.Tests;

/// <summary>The managed metadata of a collection item: its categories and tags, and their copy to an annotated copy of the item.</summary>
[Collection("app")]
public class ManagedMetadataTests(AppHost app)
{
    [Fact]
    public async Task CategoryValuesAndTagsOfAnImageAreSavedAndCopied()
    {
        var provider = app.Get<IKnowledgeCollectionWebProvider>();
        var collection = (await provider.CreateKnowledgeCollectionAsync(new KnowledgeCollection { Name = "Valve survey" })).ResultObj;
        var image = (await provider.CreateKnowledgeCollectionItemAsync(collection.Id, new ImageKnowledgeItem { Name = "valve.png", DriveId = "valve-drive-item" })).ResultObj;
        // Loads the collection through the collection service before its view models and the
        // camera service act on it.
        await app.Get<IKnowledgeCollectionService>().GetKnowledgeCollectionAsync(collection.Id);

        var categories = app.Get<IKnowledgeCollectionManagedMetadataCategoriesViewModel>();
        categories.CurrentKnowledgeCollectionId = collection.Id;
        categories.CurrentKnowledgeItemId = image.Id;
        // The search takes the text "Val" and a list of one id, and must return exactly one value,
        // named Valve.
        var equipment = (await categories.SearchForMetadataCategoryValuesAsync(new("Val", ["3f0e8a52-1c2d-4b6e-9a10-5d6c7b8a9e01"]), default)).Single();
        Assert.Equal("Valve", equipment.Name);
        await categories.UpdateMetadataCategoryValueCommand.ExecuteAsync(new UpdateMetadataCategoryValuesArgsDM { AffectedCategoryValue = equipment, Adding = true });

        var tags = app.Get<IKnowledgeCollectionManagedMetadataTagsViewModel>();
        tags.CurrentKnowledgeCollectionId = collection.Id;
        tags.CurrentKnowledgeItemId = image.Id;
        await tags.UpdateMetadataTagCommand.ExecuteAsync(new UpdateMetadataTagsArgsDM { AffectedTag = new ManagedMetadataTagDM { Name = "corrosion" }, Adding = true });

        // Refreshing re-reads the categories and tags, so the asserts below see what was stored
        // and not only local changes.
        await categories.RefreshMetadataCategoriesCommand.ExecuteAsync(null);
        await tags.RefreshMetadataTagsCommand.ExecuteAsync(null);
        Assert.Equal("Valve", Assert.Single(categories.MetadataCategories.Single(c => c.Name == "Equipment").Values).Name);
        Assert.Contains(tags.MetadataTags, t => t.Name == "corrosion");

        // An annotated copy is saved from the image viewer as a new image of the collection, with the original as its source.
        var added = new TaskCompletionSource<KnowledgeItem>(TaskCreationOptions.RunContinuationsAsynchronously);
        // The handler skips the original image's id, so only the newly added copy completes the
        // task. The task's continuations run asynchronously, outside the service's raising code.
        app.Get<IKnowledgeCollectionService>().NotificationRaised += a =>
        {
            if (a.Code == KnowledgeCollectionNotificationCode.AddedToCollection && a.Payload is KCItemResult { Item: { } item } && item.Id != image.Id) added.TrySetResult(item);
        };
        // The sourceImageId links the copy to the original image. The test expects the original's
        // tags and category values to be carried over through that link.
        await app.Get<ICameraService>().AddImageAsync(new JSImageReference { Id = "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGMwAAAAMgAxaciY+gAAAABJRU5ErkJggg==" },
            collection.Id, string.Empty, null, forCV: false, sourceImageId: image.Id);
        // Fails after 60 seconds instead of hanging if no copy is ever announced.
        var copy = await added.Task.WaitAsync(TimeSpan.FromSeconds(60));
        // Both the copy and the original are read straight from the web provider, so the original
        // must keep its metadata after the copy is made.
        foreach (var item in new[] { copy.Id, image.Id })
        {
            Assert.Contains((await provider.GetManagedTagsAsync(collection.Id, item))!, t => t.Name == "corrosion");
            Assert.Contains((await provider.GetManagedCategoriesAsync(collection.Id, item)).Single(c => c.Name == "Equipment").Values, v => v.Name == "Valve");
        }
    }
}
