/*
 * Wraps its child content in a fixed cascading value that passes this container to descendants as
 * their IActivatable.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor.Interfaces;
using MudBlazor;

using Selrodex.UnifiedClient.SharedUI.Components;

namespace MudBlazor
{
    public class ActivatableContainer : NowComponent, IActivatable
    {
        [Parameter]
        [EditorRequired]
        public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<IActivatable>>(0);
            builder.AddComponentParameter(1, "Value", this);
            // IsFixed true means Blazor treats the cascaded value as unchanging, so descendants
            // subscribe once and are not re-rendered when it changes.
            builder.AddComponentParameter(2, "IsFixed", true);
            // The child content is nested in a new fragment so it renders inside the cascading
            // value.
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(4, ChildContent)));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            this.InitializeTracking("shared", "activatableContainer");
        }

        public void Activate(object activator, MouseEventArgs args)
        {
        }
    }
}
