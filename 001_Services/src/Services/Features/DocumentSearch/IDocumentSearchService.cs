/*
 * Contract for paged search over knowledge collections, taking a search term, a page and a page
 * size.
 */
using Selrodex.UnifiedClient.Services.Models.SearchResults;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services;

public interface IDocumentSearchService
{
    Task<SearchResults<KnowledgeCollectionSearchResult>> SearchKnowledgeCollectionsAsync(string searchTerm, int page, int pageSize);
}
