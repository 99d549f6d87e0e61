/*
 * Renders a three-dot buffering indicator with each dot drawn as a 6px square span filled with
 * TextColor, and registers usage tracking under "call" with a captions path when initialized.
 */
using Microsoft.AspNetCore.Components.Rendering;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Captions;

public class ClosedCaptionBuffering : NowComponent
{
    [Microsoft.AspNetCore.Components.Parameter]
    public string TextColor { get; set; } = "#808080";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bufferingStack");
        builder.AddAttribute(2, "style", "align-items: flex-start;");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "bufferingDots");

        // The loop reuses sequence numbers 5 to 7 for every dot, because Blazor sequence numbers
        // mark source positions rather than element instances, so repeated output from one loop
        // body shares them.
        for (var dot = 0; dot < 3; dot++)
        {
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "dot");
            builder.AddAttribute(7, "style", $"width: 6px; height: 6px; background-color: {TextColor};");
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("call", new[] { "captions", "closedCaptionBuffering" });
    }
}
