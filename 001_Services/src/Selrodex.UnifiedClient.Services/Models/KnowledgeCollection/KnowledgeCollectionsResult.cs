/*
 * Wraps one page of knowledge collections with a total count and next and previous page links. It
 * infers whether more results exist by comparing the page's item count with the requested page
 * size.
 */
using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;

public class KnowledgeCollectionsResult
{
    public List<KnowledgeCollection> KnowledgeCollections { get; set; }
        = new List<KnowledgeCollection>();

    public int TotalCount { get; set; }

    public int PageSize => KnowledgeCollections.Count;

    public int? RequestedPageSize { get; set; }

    /// <summary>
    /// Requested 15, got 15 gives true; got 7 gives false; no requested size gives false. A last
    /// page that is exactly full still reports true.
    /// </summary>
    public bool HasMoreResults => RequestedPageSize == PageSize;

    public string? NextPage { get; set; }

    public string? PrevPage { get; set; }
}

/// <summary>
/// Holds only the collections and total count, without the paging fields.
/// </summary>
internal class KnowledgeCollectionSearchResultDto
{
    public List<KnowledgeCollection> KnowledgeCollections { get; set; }

    public int TotalCount { get; set; }
}
