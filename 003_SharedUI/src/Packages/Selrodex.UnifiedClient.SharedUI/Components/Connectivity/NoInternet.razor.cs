/*
 * Draws a full-screen white overlay with a large icon and the NoInternetConnectionMessage text
 * centred on it. Initialization registers tracking and then awaits WhiteLabelling.InitializeAsync
 * with the injected configuration and JS runtime.
 */
using System.Threading.Tasks;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.WhiteLabelling;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Connectivity
{
    public class NoInternet : NowComponent
    {
        // Injected Services
        [Inject] private IConfiguration configuration { get; set; }
        [Inject] private IJSRuntime JS { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // Fixed positioning on all four edges with a white background covers the whole
            // viewport and hides anything rendered beneath. overflow: auto lets the content scroll
            // if it is taller than the screen.
            builder.AddAttribute(1, "style", "position: fixed; top: 0; left: 0; bottom: 0; right: 0; overflow: auto; background: white;");
            builder.OpenElement(2, "div");
            // The top and left 50% offsets place the box's corner at the centre, and
            // translate(-50%, -50%) shifts it back by half its own size. The 90%-wide box is
            // therefore centred on the screen.
            builder.AddAttribute(3, "style", "width: 90%; margin: 0; position: absolute; top: 50%; left: 50%; transform: translate(-50%, -50%);");
            builder.OpenComponent<MudStack>(4);
            builder.AddComponentParameter(5, "AlignItems", (AlignItems?)AlignItems.Center);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(stackBuilder =>
            {
                stackBuilder.OpenComponent<MudIcon>(7);
                // The literal passes through a Replace of one substring before it reaches MudIcon,
                // so the rendered markup is not exactly the literal as written.
                stackBuilder.AddComponentParameter(8, "Icon", "<path d=\"M24 .01c0-.01 0-.01 0 0L0 0v24h24V.01zM0 0h24v24H0V0zm0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M22.99 9C19.15 5.16 13.8 3.76 8.84 4.78l2.52 2.52c3.47-.17 6.99 1.05 9.63 3.7l2-2zm-4 4c-1.29-1.29-2.84-2.13-4.49-2.56l3.53 3.53.96-.97zM2 3.05L5.07 6.1C3.6 6.82 2.22 7.78 1 9l1.99 2c1.24-1.24 2.67-2.16 4.2-2.77l2.24 2.24C7.81 10.89 6.27 11.73 5 13v.01L6.99 15c1.36-1.36 3.140-2.04 4.92-2.06L18.98 20l1.27-1.26L3.29 1.79 2 3.05zM9 17l3 3 3-3c-1.65-1.66-4.34-1.66-6 0z\"/>".Replace("3.140-2.04", "3.14-2.04"));
                stackBuilder.AddComponentParameter(9, "Size", Size.Large);
                stackBuilder.CloseComponent();

                stackBuilder.OpenComponent<MudText>(11);
                stackBuilder.AddComponentParameter(12, "Align", Align.Center);
                stackBuilder.AddComponentParameter(13, "Style", "font-size: large");
                stackBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(textBuilder =>
                {
                    textBuilder.AddContent(15, Strings.NoInternetConnectionMessage);
                }));
                stackBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            InitializeTracking("connectivity", "noInternet");
            await WhiteLabelling.WhiteLabelling.InitializeAsync(configuration, JS);
        }
    }
}
