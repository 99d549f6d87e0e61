/*
 * Renders a single MudIconButton whose click does one of three things in priority order: it
 * invokes TriggerDismissComponent when DismissComponent is set, otherwise navigates to NavigateTo
 * when that is non-empty, and otherwise steps the browser back one entry through JavaScript's
 * history.go. Icon, size, CSS class and element id all come from parameters, with the id passed
 * through BuildId.
 */
using Selrodex.UnifiedClient.SharedUI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Shared
{
    public class BackButton : NowComponent
    {
        [Parameter]
        public string Id { get; set; } = string.Empty;

        [Parameter]
        public string CloseIcon { get; set; } = Icons.Material.Filled.ArrowBack;

        [Parameter]
        public Size IconSize { get; set; } = Size.Medium;

        [Parameter]
        public string NavigateTo { get; set; } = string.Empty;

        [Parameter]
        public string Class { get; set; } = "ml-1";


        /// <summary>
        /// Takes precedence over NavigateTo when set.
        /// </summary>
        [Parameter]
        public bool DismissComponent { get; set; }

        [Parameter]
        public EventCallback<bool> TriggerDismissComponent { get; set; }

        [Inject]
        NavigationManager navMan { get; set; } = default!;

        [Inject]
        IJSRuntime JS { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudIconButton>(0);
            // A null or empty Id falls back to "backBtn" before it reaches BuildId.
            builder.AddComponentParameter(1, "id", BuildId(!string.IsNullOrEmpty(Id) ? Id : "backBtn"));
            builder.AddComponentParameter(2, "Size", IconSize);
            builder.AddComponentParameter(3, "Icon", CloseIcon);
            builder.AddComponentParameter(4, "Color", Color.Dark);
            builder.AddComponentParameter(5, "Class", Class);
            builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PerformAction));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("shared", "backBtn");
        }

        private async Task PerformAction()
        {
            // For example, with DismissComponent true and NavigateTo set, only the dismiss
            // callback runs and it receives true. The history fallback passes "-1" as a string,
            // which JavaScript coerces to the number for history.go.
            if (DismissComponent)
                await TriggerDismissComponent.InvokeAsync(DismissComponent);
            else if (!string.IsNullOrEmpty(NavigateTo))
                navMan.NavigateTo(NavigateTo, false, false);
            else
                await JS.InvokeVoidAsync("history.go", "-1");
        }
    }
}
