/*
 * One feedback document returned by a search. It carries identifiers, location, title, state, an
 * optional document type, voting data, the author, the ids it is shared with, content parts and
 * tags. Metadata is left untyped.
 */
using Selrodex.UnifiedClient.Services.Models.CognitiveSearch;

namespace Selrodex.UnifiedClient.Services.Models.Ida;

public class IdaFeedbackSearchResult
{
    public string DocumentId { get; set; } = string.Empty;

    public string CorrelationId { get; set; } = string.Empty;

    public string CollectionId { get; set; } = string.Empty;

    public string Url { get; set; } = string.Empty;

    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// Starts at 1 rather than 0 when the value is never assigned.
    /// </summary>
    public int State { get; set; } = 1;

    public DocumentType? Type { get; set; }

    public Voting Voting { get; set; } = new();

    public string AuthorId { get; set; } = string.Empty;

    public IEnumerable<string> SharedWithIds { get; set; } = Array.Empty<string>();

    public IEnumerable<string> Content { get; set; } = Array.Empty<string>();

    public IEnumerable<string> Tags { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Kept as given.
    /// </summary>
    public int Seq { get; set; }

    public object? Metadata { get; set; }
}
