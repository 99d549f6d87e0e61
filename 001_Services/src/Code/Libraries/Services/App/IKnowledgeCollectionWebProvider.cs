using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Services.Models.SearchResults;
using Selrodex.UnifiedClient.Services.Services.Graph;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services
{
    /// <summary>
    /// An interface for talking to the KC APIs.
    /// </summary>
    public interface IKnowledgeCollectionWebProvider
    {
        void SetBearerToken(string bearerToken);

        /// <summary>
        /// Retrieves a KC from the database and maps to its internal form.
        /// </summary>
        /// <param name="knowledgeCollectionId">The KC id.</param>
        /// <returns>The KC.</returns>
        Task<KnowledgeCollection> GetKnowledgeCollectionAsync(string knowledgeCollectionId);

        /// <summary>
        /// Retrieves the calls of the given KC from the database and maps to internal calls.
        /// </summary>
        /// <param name="knowledgeCollectionId">The KC id.</param>
        /// <returns>The calls of the KC.</returns>
        Task<List<CallDetails>> GetKnowledgeCollectionCallsAsync(string knowledgeCollectionId);

        Task<KnowledgeCollectionsResult> GetMyKnowledgeCollectionsAsync(KnowledgeCollectionQueryFilter queryFilter);

        Task<KnowledgeCollectionsResult> GetNextPageAsync(string nextUrl);

        /// <summary>
        /// Creates a KC in the database.
        /// </summary>
        /// <param name="knowledgeCollection">The KC.</param>
        /// <returns>The newly created KC.</returns>
        Task<KCApiResult<KnowledgeCollection>> CreateKnowledgeCollectionAsync(KnowledgeCollection knowledgeCollection);

        Task<KnowledgeCollection> UpdateKnowledgeCollectionAsync(string id, KnowledgeCollection knowledgeCollection);

        /// <summary>
        /// Deletes a KC from the database.
        /// </summary>
        /// <param name="knowledgeCollectionId">The KC id.</param>
        /// <returns>Whether the KC could be deleted.</returns>
        Task<bool> DeleteKnowledgeCollectionAsync(string knowledgeCollectionId);

        Task<KCApiResult<KnowledgeItem>> CreateKnowledgeCollectionItemAsync(string knowledgeCollectionId, KnowledgeItem knowledgeItem);

        Task<bool> AddCollaboratorToKnowledgeCollectionAsync(string knowledgeCollectionId, string userId);

        Task<bool> RemoveCollaboratorFromKnowledgeCollectionAsync(string knowledgeCollectionId, string userId);

        Task<SearchResults<KnowledgeCollectionSearchResult>> SearchKnowledgeCollectionsAsync(string searchTerm, int page, int pageSize);

        /// <summary>
        /// finds a KC for a given item type/reference pair.  This is how we connect a Call, e.g., to its collection
        /// </summary>
        /// <param name="itemType"></param>
        /// <param name="itemReferenceId"></param>
        /// <returns></returns>
        Task<KnowledgeCollection> FindKnowledgeCollectionForItemAsync(KnowledgeItemType itemType, string itemReferenceId);

        Task<EndOfCallNotesResult> GetCurrentEndOfCallNotesResultAsync(string knowledgeCollectionId, string serverCallId);

        Task<EndOfCallNotesResult> CheckoutEndOfCallNotesResultAsync(string knowledgeCollectionId, string serverCallId);

        Task<EndOfCallNotesResult> ExpireEndOfCallNotesLockAsync(string knowledgeCollectionId, string serverCallId);

        Task<bool> SubmitEndOfCallNotesResultAsync(string knowledgeCollectionId, string serverCallId, string summary);

        Task<KnowledgeCollection> GetCollectionForPendingCall(string pendingCallId);

        Task SetCollectionForPendingCall(string pendingCallId, string knowledgeCollectionId);

        Task<KCApiResult<KnowledgeItem>> UpdateItemInCollection(string knowledgeCollectionId, KnowledgeItem item);

        Task<bool> DeleteItemFromCollection(string knowledgeCollectionId, string itemId);

        Task<GraphUploadSession> CreateUploadSessionForCollection(string knowledgeCollectionId, string fileName, string requestedByDisplayName, KnowledgeItemType knowledgeItemType);

        Task<GraphUploadSession> CreateUploadSessionForCall(string serverCallId, string fileName, string guestToken, string requestedByDisplayName, KnowledgeItemType knowledgeItemType);

        Task<string> GetGuestTokenForCallAsync(string serverCallId, bool createAccess, string requestedByDisplayName, string guestAcsId = "", string driveId = "");

        Task<List<ManagedMetadataCategory>> GetManagedCategoriesAsync(string knowledgeCollectionId, string knowledgeItemId);

        Task<List<ManagedMetadataTag>> GetManagedTagsAsync(string knowledgeCollectionId, string knowledgeItemId);

        Task<UpdateManagedMetadataCategoryValuesResponse> UpdateManagedCategoryValuesAsync(string knowledgeCollectionId, string knowledgeItemId, ManagedMetadataCategoryValue categoryValue, bool adding);

        Task<UpdateManagedMetadataTagsResponse> UpdateManagedTagsAsync(string knowledgeCollectionId, string knowledgeItemId, List<ManagedMetadataTag> tagsToAdd, List<ManagedMetadataTag> tagsToRemove);

        Task<List<ManagedMetadataCategory>> SearchMetadataCategoriesAsync(string knowledgeCollectionId, string knowledgeItemId, string searchTerm, List<string> categoryIds, CancellationToken cancellationToken);

        Task<List<ManagedMetadataTag>> SearchMetadataTagsAsync(string knowledgeCollectionId, string knowledgeItemId, string searchTerm, CancellationToken cancellationToken);

        Task CopyManagedMetadataAsync(string knowledgeCollectionId, string knowledgeItemId, string sourceKnowledgeItemId, bool includeTags, bool includeCategories);
    }
}
