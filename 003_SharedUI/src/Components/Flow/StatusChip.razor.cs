/*
 * Renders a MudBlazor chip with caller-supplied text, colour, variant, extra classes and style. An
 * inline style block gives the card-status class, which the chip always carries, pointer-events
 * none, so the chip ignores clicks and hover.
 */
using MudBlazor;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Selrodex.UnifiedClient.SharedUI.Components.Flow
{
    public class StatusChip : NowComponent
    {
        [Parameter, EditorRequired] public string Class { get; set; } = string.Empty;
        [Parameter, EditorRequired] public string Style { get; set; } = string.Empty;
        [Parameter, EditorRequired] public string Text { get; set; } = string.Empty;
        [Parameter, EditorRequired] public Color Color { get; set; }
        [Parameter, EditorRequired] public Variant Variant { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The style block is emitted on every render, ahead of the chip. Its rule reaches
            // every element with the card-status class, not only this chip.
            builder.AddMarkupContent(0, "<style type=\"text/css\">\r\n    .card-status {\r\n        pointer-events: none;\r\n    }\r\n</style>\r\n\r\n");
            builder.OpenComponent<MudChip<string>>(1);
            // The caller's classes follow the fixed ones. An empty Class just leaves a trailing
            // space.
            builder.AddComponentParameter(2, "Class", "card-status darken-3 " + Class);
            builder.AddComponentParameter(3, "Style", Style);
            // Wrapped as nullable values to match the chip's nullable Color and Variant
            // parameters.
            builder.AddComponentParameter(4, "Color", new Color?(Color));
            builder.AddComponentParameter(5, "Variant", new Variant?(Variant));
            builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, Text)));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("flow", "statusChip");
        }
    }
}
