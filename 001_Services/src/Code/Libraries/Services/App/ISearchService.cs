/*
 * Declares a search service over email, knowledge collections, content, contacts and doc links. It
 * has flags that report whether workspace, SharePoint and email are enabled, and CancelSearches
 * for pending searches. Email, knowledge collection and content searches are paged by page and
 * pageSize and return SearchResults of their own result type, while contacts and doc links take
 * only a search term.
 */
using Selrodex.UnifiedClient.Services.Models.Content;
using Selrodex.UnifiedClient.Services.Models.Contacts;
using Selrodex.UnifiedClient.Services.Models.Email;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Services.Models.SearchResults;
using Selrodex.UnifiedClient.Services.Models.Search;
using Selrodex.UnifiedClient.Utility.Notification;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services
{
    public interface ISearchService : IServiceBase<SearchServiceNotificationCode>
    {
        bool IsWorkSpaceEnabled { get; }

        bool IsSharepointEnabled { get; }

        bool IsEmailEnabled { get; }

        bool SearchSelectedSitesOnly { get; }

        void CancelSearches();

        Task<SearchResults<EmailSearchResult>> GetEmailAsync(string searchTerm, int page, int pageSize);

        Task<SearchResults<KnowledgeCollectionSearchResult>> GetKnowledgeCollectionAsync(string searchTerm, int page, int pageSize);

        /// <summary>
        /// Content search also takes a source and a set of types. UpdateContentAsync takes the same
        /// kind of source to refresh one result.
        /// </summary>
        Task<SearchResults<ContentSearchResult>> GetContentAsync(string searchTerm, int page, int pageSize, ContentSearchSource searchSource, ContentSearchTypes searchTypes);

        Task<ContentSearchResult> UpdateContentAsync(ContentSearchResult contentSearchResult, ContentSearchSource searchSource);

        Task<List<Contact>> GetContactsAsync(string searchTerm);

        Task<DoclinkResult> GetDocLinkAsync(string searchTerm);
    }
}
