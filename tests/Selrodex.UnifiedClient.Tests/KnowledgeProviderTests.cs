/*
 * Exercises the knowledge collection web provider and the call transcript provider against the
 * shared signed-in host. It covers the collection lifecycle, call items, end-of-call notes and
 * transcript summaries. Each test makes its own collection through CreateAsync with a distinct
 * name and call id, so searches and item counts are not confused by other tests' data in the
 * shared store. Every check reads state back through a provider rather than trusting a write
 * call's return value.
 */
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.CallTranscript;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;

namespace Selrodex.UnifiedClient.Tests;

/// <summary>Knowledge collections, their items, end-of-call notes and call transcripts through their web providers.</summary>
[Collection("app")]
public class KnowledgeProviderTests(AppHost app)
{
    /// <summary>
    /// Resolved from the host on each use.
    /// </summary>
    private IKnowledgeCollectionWebProvider Collections => app.Get<IKnowledgeCollectionWebProvider>();

    /// <summary>
    /// Unwraps the result to the backend's copy, which carries the Id that every later call in a
    /// test uses.
    /// </summary>
    private async Task<KnowledgeCollection> CreateAsync(string name) =>
        (await Collections.CreateKnowledgeCollectionAsync(new KnowledgeCollection { Name = name })).ResultObj;

    [Fact]
    public async Task CollectionIsCreatedRenamedSharedListedAndDeleted()
    {
        var created = await CreateAsync("Pump 7 inspection");
        created.Name = "Pump 7 overhaul";
        // The search on the new name below is what proves the rename was stored.
        await Collections.UpdateKnowledgeCollectionAsync(created.Id, created);
        Assert.True(await Collections.AddCollaboratorToKnowledgeCollectionAsync(created.Id, "u-1002"));

        var mine = await Collections.GetMyKnowledgeCollectionsAsync(new KnowledgeCollectionQueryFilter { SearchTerm = "overhaul" });
        // SharedWith must be exactly the one collaborator added, not merely contain it.
        Assert.Equal(["u-1002"], Assert.Single(mine.KnowledgeCollections, c => c.Id == created.Id).SharedWith);
        // Search results point at a collection by the address "/collections/" followed by its id.
        Assert.Contains((await Collections.SearchKnowledgeCollectionsAsync("Pump 7 overhaul", 0, 10)).Entries, r => r.Url == "/collections/" + created.Id);

        Assert.True(await Collections.DeleteKnowledgeCollectionAsync(created.Id));
        // The same filter that found the collection must now return nothing.
        Assert.Empty((await Collections.GetMyKnowledgeCollectionsAsync(new KnowledgeCollectionQueryFilter { SearchTerm = "overhaul" })).KnowledgeCollections);
    }

    [Fact]
    public async Task CallItemIsAddedFoundByItsCallRenamedAndDeleted()
    {
        var collection = await CreateAsync("Valve call");
        // The item's ServerCallId is the key that FindKnowledgeCollectionForItemAsync uses,
        // together with the Call item type, to find the owning collection.
        var item = (await Collections.CreateKnowledgeCollectionItemAsync(collection.Id, new CallKnowledgeItem { ServerCallId = "call-valve", DisplayName = "Call" })).ResultObj;
        Assert.Equal(collection.Id, (await Collections.FindKnowledgeCollectionForItemAsync(KnowledgeItemType.Call, "call-valve")).Id);

        item.DisplayName = "Valve walkthrough";
        await Collections.UpdateItemInCollection(collection.Id, item);
        // Single and IsType check that the update replaced the item in place instead of adding a
        // second one.
        Assert.Equal("Valve walkthrough", Assert.IsType<CallKnowledgeItem>(Assert.Single((await Collections.GetKnowledgeCollectionAsync(collection.Id)).Items)).DisplayName);

        Assert.True(await Collections.DeleteItemFromCollection(collection.Id, item.Id));
        Assert.Empty((await Collections.GetKnowledgeCollectionAsync(collection.Id)).Items);
    }

    [Fact]
    public async Task EndOfCallNotesAreCheckedOutSubmittedAndShownOnTheCall()
    {
        var collection = await CreateAsync("Compressor call");
        await Collections.CreateKnowledgeCollectionItemAsync(collection.Id, new CallKnowledgeItem { ServerCallId = "call-compressor" });
        // The notes are checked out before they are submitted. Checkout must report success for
        // this collection and call id.
        Assert.True((await Collections.CheckoutEndOfCallNotesResultAsync(collection.Id, "call-compressor")).Success);
        Assert.True(await Collections.SubmitEndOfCallNotesResultAsync(collection.Id, "call-compressor", "Replaced the seal"));

        Assert.Equal("Replaced the seal", (await Collections.GetCurrentEndOfCallNotesResultAsync(collection.Id, "call-compressor")).EndOfCallNotes);
        // The submitted notes also appear on the collection's single call entry, not only through
        // the notes endpoint.
        Assert.Equal("Replaced the seal", (await Collections.GetKnowledgeCollectionAsync(collection.Id)).Calls.Single().Notes);
    }

    [Fact]
    public async Task TranscriptSummaryIsEditedAndReadBack()
    {
        var collection = await CreateAsync("Boiler call");
        await Collections.CreateKnowledgeCollectionItemAsync(collection.Id, new CallKnowledgeItem { ServerCallId = "call-boiler" });
        var transcripts = app.Get<ICallTranscriptProvider>();
        // IsType fails on a null status. Before any summary exists, the transcript status must
        // report Exists as false.
        Assert.False(Assert.IsType<CallTranscriptStatus>(await transcripts.GetTranscriptStatusAsync(collection.Id, "call-boiler", default)).Exists);
        // A null summary status counts as not existing.
        Assert.False((await transcripts.GetTranscriptSummaryStatusAsync(collection.Id, "call-boiler", default))?.Exists ?? false);

        await transcripts.UpdateTranscriptSummaryAsync(collection.Id, "call-boiler", ["Pressure checked", "Valve replaced"], default);
        Assert.True((await transcripts.GetTranscriptSummaryStatusAsync(collection.Id, "call-boiler", default))?.Exists);
        // The summary comes back as the same lines in the same order.
        Assert.Equal(["Pressure checked", "Valve replaced"], (await transcripts.GetTranscriptSummaryAsync(collection.Id, "call-boiler", default))?.Summary);
    }
}
