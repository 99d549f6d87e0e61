/*
 * Contract for Microsoft Graph search over emails and files by page and page size, with
 * cancellation; APIName is a constant naming this API.
 */
using Selrodex.UnifiedClient.Services.Models.Content;
using Selrodex.UnifiedClient.Services.Models.Email;
using Selrodex.UnifiedClient.Services.Models.SearchResults;

namespace Selrodex.UnifiedClient.Services.Services.Graph;

public interface IGraphSearchWebProvider
{
    public const string APIName = "GRAPH_SEARCH_REST_API";

    Task<SearchResults<EmailSearchResult>> SearchEmailsAsync(string searchTerm, int page, int pageSize, CancellationToken cancellationToken);
    Task<SearchResults<ContentSearchResult>> SearchFilesAsync(string searchTerm, int page, int pageSize, CancellationToken cancellationToken);
}
