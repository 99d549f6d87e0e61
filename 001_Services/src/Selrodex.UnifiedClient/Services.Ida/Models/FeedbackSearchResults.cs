/*
 * Holds a page of feedback documents with the overall match count.
 */
namespace Selrodex.UnifiedClient.Services.Models.Ida;

public class IdaFeedbackSearchResults
{
    public long TotalCount { get; set; }

    public IList<IdaFeedbackSearchResult> Documents { get; set; } = new List<IdaFeedbackSearchResult>();
}
