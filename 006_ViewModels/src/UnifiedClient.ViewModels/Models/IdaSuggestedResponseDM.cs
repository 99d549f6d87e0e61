/*
 * Pairs a suggested response's request message and answer with a busy flag; the converting
 * constructor wraps each service part only when it is present and otherwise leaves it null.
 */
using Selrodex.UnifiedClient.Services.Models.Ida;
using Selrodex.UnifiedClient.ViewModels.Models.Ida;

namespace Selrodex.UnifiedClient.ViewModels.Models;

public class IdaSuggestedResponseDM
{
    public IdaMessageDM? Request { get; init; }
    public IdaChatMessageDM? Response { get; set; }
    public bool IsBusy { get; set; }

    public IdaSuggestedResponseDM()
    {
    }

    public IdaSuggestedResponseDM(IdaSuggestedResponse sr)
    {
        if (sr.Request != null)
        {
            Request = new IdaMessageDM(sr.Request.SenderId, sr.Request.SenderDisplayName, sr.Request.Content, sr.Request.Timestamp);
        }
        if (sr.Response is not null)
        {
            Response = new IdaChatMessageDM(sr.Response);
        }
        IsBusy = sr.IsBusy;
    }
}

/// <summary>
/// A named list type with no members of its own.
/// </summary>
public class IdaSuggestedResponseDMList : List<IdaSuggestedResponseDM>
{
}
