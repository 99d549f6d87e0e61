/*
 * Extends a parsed source link with a reference number, feedback and document ids and a vote; the
 * base constructor receives the path and label and classifies the source.
 */
using Selrodex.UnifiedClient.Services.Models.Ida;

namespace Selrodex.UnifiedClient.ViewModels.Models;

public class IdaReferenceDM : IdaSourceLinkDM
{
    public string Number { get; }
    public string? FeedbackId { get; set; }
    public string? DocumentId { get; set; }
    public string? DocumentSourceId { get; set; }
    public VoteValue Vote { get; set; }
	
    public IdaReferenceDM(string? feedbackId, string? documentSourceId, string? documentId, string number, string linkLabel, string path, DocumentFeedback.VoteValue vote)
        : base(path, linkLabel, documentSourceId, documentId)
    {
        FeedbackId = feedbackId;
        DocumentSourceId = documentSourceId;
        DocumentId = documentId;
        Number = number;
        // Converts by underlying number, not by name: a service value of 1 becomes Up, and a value
        // outside -1 to 1 is kept as an unnamed value.
        Vote = (VoteValue)vote;
    }

    public enum VoteValue
    {
        Down = -1,
        None = 0,
        Up = 1
    }
}
