/*
 * Renders a loading indicator: a bufferingStack div holding an h4 with BufferingText, followed by
 * a row of three dot spans, all coloured with TextColor. The heading font size is chosen on each
 * render from ResizeOnBreakPoint and the base component's LayoutViewModel.IsMobile. OnInitialized,
 * which Blazor runs before the first render, registers the tracking names and calls
 * StartProcessingBreakpointChanges.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Selrodex.UnifiedClient.SharedUI.Components;
using MudBlazor.Utilities;

namespace Selrodex.UnifiedClient.SharedUI.Shared
{
    public class Buffering : NowComponent, IDisposable
    {
        [Parameter]
        public string BufferingText { get; set; } = "";

        [Parameter]
        public bool ResizeOnBreakPoint { get; set; } = true;

        [Parameter]
        public string TextColor { get; set; } = "#808080";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The small size needs both conditions, because && binds tighter than ?:.
            // ResizeOnBreakPoint true with IsMobile true gives 10px, and if either is false the
            // size is 20px.
            var fontSize = ResizeOnBreakPoint && LayoutViewModel.IsMobile ? "10px" : "20px";
            // TextColor is concatenated unchanged into the heading and dot styles, so any CSS
            // colour string works; the default is a grey hex value.
            var dotStyle = "background-color: " + TextColor;

            // Sequence numbers are fixed literals that let Blazor's diff match each node across
            // renders. Any new node needs its own unique number in source order.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "bufferingStack");

            builder.OpenElement(2, "h4");
            builder.AddAttribute(3, "style", "font-size: " + fontSize + "; color: " + TextColor);
            builder.AddContent(4, BufferingText);
            builder.CloseElement();
            builder.AddMarkupContent(5, "\r\n    ");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "bufferingDots");

            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "dot");
            builder.AddAttribute(10, "style", dotStyle);
            builder.CloseElement();
            builder.AddMarkupContent(11, "\r\n        ");

            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "dot");
            builder.AddAttribute(14, "style", dotStyle);
            builder.CloseElement();
            builder.AddMarkupContent(15, "\r\n        ");

            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "dot");
            builder.AddAttribute(18, "style", dotStyle);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("shared", new[]
            {
                "buffering",
            });

            // The font-size choice reads LayoutViewModel.IsMobile on every render, and the
            // breakpoint handling is started here.
            StartProcessingBreakpointChanges();
        }

        /// <summary>
        /// Hides the base Dispose. Because the class lists IDisposable again, disposal through the
        /// interface lands here and is forwarded to base.Dispose.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
        }
    }
}
