/*
 * A knowledge collection search hit that implements ISearchResult; its init-only properties fix it
 * once created, with strings and the tag list empty rather than null.
 */
using Selrodex.UnifiedClient.Services.Models.SearchResults;

namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;

public class KnowledgeCollectionSearchResult : ISearchResult
{
    public string Url { get; init; } = string.Empty;

    public string Name { get; init; } = string.Empty;

    public string Description { get; init; } = string.Empty;

    public List<string> Tags { get; init; } = new();

    public string Author { get; init; } = string.Empty;

    /// <summary>
    /// Holds DateTime.MinValue when it is not set.
    /// </summary>
    public DateTime StartTime { get; init; }

    public string ThumbnailUrl { get; init; } = string.Empty;

    public string KnowledgeIntegrationId { get; init; } = string.Empty;
}
