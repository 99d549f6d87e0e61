/*
 * An email search hit that implements ISearchResult; its properties are init-only, so it is fixed
 * once created, with strings empty unless set.
 */
using Selrodex.UnifiedClient.Services.Models.SearchResults;

namespace Selrodex.UnifiedClient.Services.Models.Email;

public class EmailSearchResult : ISearchResult
{
    public string Url { get; init; } = string.Empty;

    public string Subject { get; init; } = string.Empty;

    public bool HasAttachments { get; init; }

    public string BodyPreview { get; init; } = string.Empty;

    public string From { get; init; } = string.Empty;

    public DateTime SentDateTime { get; init; }

    public DateTime ReceivedDateTime { get; init; }
}
