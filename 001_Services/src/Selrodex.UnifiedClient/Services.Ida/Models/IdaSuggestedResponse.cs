/*
 * Pairs a request message with its response and a busy flag.
 */
namespace Selrodex.UnifiedClient.Services.Models.Ida;

public class IdaSuggestedResponse
{
    public IdaMessage? Request { get; init; }

    /// <summary>
    /// Response and IsBusy are settable, unlike Request, so they can be filled in after
    /// construction.
    /// </summary>
    public IdaChatMessage? Response { get; set; }

    public bool IsBusy { get; set; }
}
