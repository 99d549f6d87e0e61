/*
 * Extends the base chat message with the service message's context, raw context and references.
 * Each reference becomes an IdaReferenceDM, whose number is turned into a string and whose source
 * path is parsed there.
 */
using Selrodex.UnifiedClient.Services.Models.Ida;

namespace Selrodex.UnifiedClient.ViewModels.Models;

public class IdaChatMessageDM : ChatMessageDM
{
    public string Context { get; }
    public string RawContext { get; }
    public List<IdaReferenceDM> References { get; }

    public IdaChatMessageDM(IdaChatMessage cm) : base(cm)
    {
        Context = cm.Context;
        RawContext = cm.RawContext;
        // References are copied into a new list at construction, so later changes to the service
        // message's list are not seen here.
        References = cm.References.Select(
            x => new IdaReferenceDM(
                x.FeedbackId,
                x.FeedbackDocumentSourceId,
                x.FeedbackDocumentId,
                x.Number.ToString(),
                x.LinkLabel,
                x.Source,
                x.Vote)
        ).ToList();
    }
}
