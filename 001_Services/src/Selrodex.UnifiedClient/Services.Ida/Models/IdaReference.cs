/*
 * A numbered citation that links an answer to a feedback document and its source, with the vote
 * cast on it.
 */
namespace Selrodex.UnifiedClient.Services.Models.Ida;

public class IdaReference
{
    public string FeedbackId { get; set; } = string.Empty;

    public string FeedbackDocumentId { get; set; } = string.Empty;

    public string FeedbackDocumentSourceId { get; set; } = string.Empty;

    public string Source { get; set; } = string.Empty;

    public string LinkLabel { get; set; } = string.Empty;

    public int Number { get; set; }

    public DocumentFeedback.VoteValue Vote { get; set; }
}
