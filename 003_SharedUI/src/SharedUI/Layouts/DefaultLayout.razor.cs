/*
 * Lays out an authorized page. The body goes into a large-width MudContainer with vertical
 * spacing, and a bottom navigation menu follows for users in the USER role when the layout view
 * model reports a mobile device. It nests inside FullScreenLayout, reads that layout through its
 * named cascade, and on initialization switches it to scrolling overflow.
 */
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Layouts;

[Layout(typeof(FullScreenLayout))]
public class DefaultLayout : LayoutComponentBase
{
    [Inject] private ILayoutViewModel viewModel { get; set; }

    [CascadingParameter(Name = "FullScreenLayout")]
    private FullScreenLayout FullScreenLayout { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "id", "dl-container");
        builder.AddComponentParameter(2, "MaxWidth", MaxWidth.Large);
        builder.AddComponentParameter(3, "Class", "my-4 pt-4");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(containerContent =>
        {
            containerContent.AddContent(5, Body);
        }));
        builder.CloseComponent();

        builder.OpenComponent<AuthorizeView>(7);
        builder.AddComponentParameter(8, "Roles", "USER");
        builder.AddAttribute(9, "Authorized", (RenderFragment<AuthenticationState>)(context => content =>
        {
            if (viewModel.IsMobile)
            {
                content.OpenComponent<NavMenuBottom>(10);
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Needs the cascade from FullScreenLayout to be present. The setter rebuilds that layout's
        // paper class with overflow-scroll and rerenders it.
        FullScreenLayout.HideOverflow = false;
    }
}
