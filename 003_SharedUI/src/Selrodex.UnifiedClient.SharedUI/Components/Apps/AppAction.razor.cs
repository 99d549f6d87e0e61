/*
 * Renders a text-style MudButton that opens ActionLink in a new browsing context (target _blank)
 * and uses ActionText as its label. Tracking is set up once when the component initializes.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;

namespace Selrodex.UnifiedClient.SharedUI.Components.Apps
{
    public class AppAction : NowComponent
    {
        protected override void OnInitialized()
        {
            InitializeTracking("apps", new[] { "appAction" });
        }
        [Parameter]
        public string ActionText { get; set; } = String.Empty;
        [Parameter]
        public string ActionLink { get; set; } = String.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddComponentParameter(1, "Variant", Variant.Text);
            builder.AddComponentParameter(2, "Style", "color:#1976D2;");
            builder.AddComponentParameter(3, "Href", ActionLink);
            builder.AddComponentParameter(4, "Target", "_blank");
            // ActionText is the button's only child content, so the empty default gives a button
            // with no label.
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(6, ActionText)));
            builder.CloseComponent();
        }
    }
}
