/*
 * Renders a page, gated by the AppEnvironmentSwitching policy, that shows a titled header followed
 * by the environment switcher component, and registers tracking when it is initialized.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.SharedUI.Layouts;
using Selrodex.UnifiedClient.SharedUI.Shared;

namespace Selrodex.UnifiedClient.SharedUI.Pages
{
    [Authorize]
    [Authorize(Policy = "AppEnvironmentSwitching")]
    [Layout(typeof(DefaultLayout))]
    [Route("/appenvironment")]
    public class AppEnvironment : NowComponent
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddComponentParameter(1, "Title", Strings.AppEnvironment);
            builder.CloseComponent();
            builder.AddMarkupContent(2, "\r\n\r\n");
            // The name is fully qualified because this page class is itself named AppEnvironment,
            // so a shorter AppEnvironment prefix would resolve to the page class.
            builder.OpenComponent<Components.AppEnvironment.AppEnvironmentSwitcher>(3);
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("pages", "appEnvironment");
        }
    }
}
