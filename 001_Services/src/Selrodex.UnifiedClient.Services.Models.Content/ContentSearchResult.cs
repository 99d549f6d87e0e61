/*
 * A content search hit that implements ISearchResult, with file details, highlights and a
 * thumbnail.
 */
using Selrodex.UnifiedClient.Services.Models.SearchResults;

namespace Selrodex.UnifiedClient.Services.Models.Content;

public class ContentSearchResult : ISearchResult
{
    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string Url { get; set; } = string.Empty;

    public string Author { get; set; } = string.Empty;

    public string Type { get; set; } = string.Empty;

    /// <summary>
    /// DateTime.MinValue marks a result whose modification time was never set.
    /// </summary>
    public DateTime ModifiedTime { get; set; } = DateTime.MinValue;

    public string Participants { get; set; } = string.Empty;

    public List<ContentHighlights> Highlights { get; set; } = new();

    /// <summary>
    /// An empty array, not null, stands for a missing thumbnail.
    /// </summary>
    public byte[] Thumbnail { get; set; } = Array.Empty<byte>();
}
