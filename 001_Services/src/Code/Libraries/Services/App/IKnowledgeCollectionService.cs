/*
 * Declares the knowledge collection service: it creates, shares, closes, loads, filters, pages and
 * deletes collections, and manages their items, images, meetings, managed metadata, reports and
 * end-of-call notes. The KnowledgeCollections property exposes loaded collections as an observable
 * list. FilteredCollectionIds holds ids separately, as strings. Cached lookups sit beside async
 * fetches. RequestThumbnail and RequestFileInfo return void, while the
 * KnowledgeItemThumbnailUpdated and KnowledgeItemFileInfoUpdated events carry an
 * ISharePointKnowledgeItem.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services.Models.AI.ComputerVision;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Utility.Models;
using Selrodex.UnifiedClient.Utility.Notification;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services
{
    public interface IKnowledgeCollectionService : IServiceBase<KnowledgeCollectionNotificationCode>
    {
        string ActiveCallCollectionId { get; }

        /// <summary>
        /// Both observable lists are settable, so a caller can swap in a whole new instance;
        /// handlers attached to the old instance's change events would then stop receiving changes.
        /// </summary>
        UniqueObservableCollection<KnowledgeCollection> KnowledgeCollections { get; set; }

        UniqueObservableCollection<string> FilteredCollectionIds { get; set; }

        bool ReportInProgress { get; }

        Task<KnowledgeCollection> CreateNewCollection();

        Task<bool> ShareCollectionAsync(string id, List<string> sharedWith);

        Task CloseCollection(string id, List<string> sharedWith);

        Task<KnowledgeCollection> GetKnowledgeCollectionAsync(string id);

        /// <summary>
        /// This is synchronous, unlike GetKnowledgeCollectionAsync, so it can only return what is
        /// already held. PreloadCachedKnowledgeCollection takes an array of ids to load ahead.
        /// </summary>
        KnowledgeCollection GetCachedKnowledgeCollection(string id);

        Task PreloadCachedKnowledgeCollection(string[] ids);

        Task<KnowledgeCollection> GetKnowledgeCollectionForItem(KnowledgeItemType itemType, string itemReferenceId);

        /// <summary>
        /// Retrieves the calls of the given KC from the database and maps to internal calls.
        /// </summary>
        /// <param name="id">The KC id.</param>
        /// <returns>The calls of the KC.</returns>
        Task<List<CallDetails>> GetKnowledgeCollectionCallsAsync(string id);

        /// <summary>
        /// maxCollectionsToLoad limits the load, and loadMore defaults to true here and in
        /// GetSharedWithCollectionsAsync.
        /// </summary>
        Task<List<KnowledgeCollection>> GetAuthoredCollectionsAsync(int maxCollectionsToLoad, bool loadMore = true);

        Task<List<KnowledgeCollection>> GetSharedWithCollectionsAsync(int maxCollectionsToLoad, bool loadMore = true);

        /// <summary>
        /// authoredOnly and excludeAuthored are separate flags. The result is a bool, not the
        /// matching collections.
        /// </summary>
        Task<bool> GetFilteredCollectionsAsync(string searchTerm, bool authoredOnly, bool excludeAuthored);

        Task GetNewCollections();

        /// <summary>
        /// Returns a bool instead of the page itself, unlike GetAuthoredCollectionsAsync.
        /// </summary>
        Task<bool> GetNextPage();

        Task GetMyKnowledgeCollectionsAsync();

        /// <summary>
        /// Only collectionId and imageReferenceOrUrl are required. Every other argument defaults to
        /// an empty string or null, so callers pass only the call id, blob URL, analysis, file
        /// name, location or source ids they have.
        /// </summary>
        Task UploadImageForCollection(string collectionId, string imageReferenceOrUrl, string serverCallId = "", string blobUrl = "", CVAnalysis analysis = null, string filename = "", GeoCoordinate location = null, string remoteCaptureUuid = null,
            string sourceImageId = null);

        Task RenameFileAsync(string collectionId, string itemId, string newName);

        Task<bool> UpdateImageAnalysis(string collectionId, string imageId, CVAnalysis analysis);

        /// <summary>
        /// Returns void, unlike UpdateImageAnalysis, so callers get no result or task to await.
        /// </summary>
        void LoadCVAnalysisForImage(string collectionId, string imageId);

        /// <summary>
        /// bypassDeletingFromSharePoint has no default, so every caller must choose whether the
        /// SharePoint copy is deleted too.
        /// </summary>
        Task DeleteSharePointKnowledgeItemFromCollectionAsync(
            string collectionId, string itemId, bool bypassDeletingFromSharePoint);

        Task<KnowledgeItem> UpdateKnowledgeItem(KnowledgeItem knowledgeItem);

        Task AddMeetingToCollection(string id, string meetingId, string topic, bool isTeamsMeeting);

        /// <summary>
        /// This and CreateCollectionForMeetingAsync take the same meeting id, Teams flag and
        /// newCollectionName arguments.
        /// </summary>
        Task<KnowledgeCollection> GetOrCreateCollectionForMeetingAsync(string meetingId, bool isTeamsMeeting, string newCollectionName);

        Task<KnowledgeCollection> CreateCollectionForMeetingAsync(string meetingId, bool isTeamsMeeting, string newCollectionName);

        Task UpdateKnowledgeCollectionAsync(string id, KnowledgeCollection updatedKnowledgeCollection);

        Task<bool> DeleteKnowledgeCollectionAsync(string id);

        Task<bool> CanUploadToCollectionAsync(string id);

        void RequestThumbnail(ISharePointKnowledgeItem knowledgeItem);

        void RequestFileInfo(ISharePointKnowledgeItem knowledgeItem);

        /// <summary>
        /// All four end-of-call notes methods take the same collection id and server call id. They
        /// get the current result, check it out, expire its lock, or submit a summary string.
        /// </summary>
        Task<EndOfCallNotesResult> GetCurrentEndOfCallNotesResultAsync(string knowledgeCollectionId, string serverCallId);

        Task<EndOfCallNotesResult> CheckoutEndOfCallNotesResultAsync(string knowledgeCollectionId, string serverCallId);

        Task<EndOfCallNotesResult> ExpireEndOfCallNotesLockAsync(string knowledgeCollectionId, string serverCallId);

        Task<bool> SubmitEndOfCallNotesResultAsync(string knowledgeCollectionId, string serverCallId, string summary);

        Task GenerateCollectionReportAsync(string baseUri, string collectionId, string brand);

        /// <summary>
        /// createAccess is required, while guestAcsId and driveId default to empty strings.
        /// </summary>
        Task<string> GetGuestTokenForActiveCallAsync(bool createAccess, string guestAcsId = "", string driveId = "");

        Task<CallDetails> GetActiveCallDetailsAsync();

        Task<List<ManagedMetadataCategory>> GetManagedCategoriesForItemAsync(string id, string itemId);

        Task<List<ManagedMetadataTag>> GetManagedTagsForItemAsync(string id, string itemId);

        Task UpdateManagedCategoryValuesForFileAsync(string id, string itemId, UpdateMetadataCategoryValuesArgs updateArgs);

        Task UpdateManagedTagsForFileAsync(string id, string itemId, UpdateMetadataTagsArgs updateArgs);

        /// <summary>
        /// Both metadata searches take a CancellationToken so a pending search can be cancelled.
        /// The category search also narrows by categoryIds.
        /// </summary>
        Task<List<ManagedMetadataCategory>> SearchMetadataCategoryValuesAsync(string id, string itemId, string searchTerm, List<string> categoryIds, CancellationToken cancellationToken);

        Task<List<ManagedMetadataTag>> SearchMetadataTagsAsync(string id, string itemId, string searchTerm, CancellationToken cancellationToken);

        Task TriggerSharePointKnowledgeItemBrowserDownloadAsync(string driveId);

        void NotifyShowEndOfCallNotes(string collectionId, string serverCallId);

        event EventHandler<ISharePointKnowledgeItem> KnowledgeItemThumbnailUpdated;
        event EventHandler<ISharePointKnowledgeItem> KnowledgeItemFileInfoUpdated;
    }
}
