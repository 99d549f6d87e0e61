/*
 * Renders a full-width bottom drawer holding a toolbar whose content follows
 * LayoutViewModel.BarMode: Call shows CallToolBar and Camera shows CameraToolBar. The drawer is
 * open for any mode other than Hidden. Initialization registers a BarMode change callback that
 * re-renders the component, and Dispose removes that same callback before base disposal. The
 * register and remove calls must stay paired with identical arguments.
 */
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.SharedUI.Components.Toolbars;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Models.ToolBar;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Shared;

public class ToolBar : NowComponent, IDisposable
{
    private readonly string ToolbarHeight = "64px";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDrawer>(0);
        // Open is tied to BarMode on every render, so switching to Hidden closes the drawer
        // without any separate state. A non-Hidden mode other than Call or Camera would open an
        // empty toolbar, because the switch below has no default case.
        builder.AddComponentParameter(1, "Open", LayoutViewModel.BarMode != ToolBarMode.Hidden);
        builder.AddComponentParameter(2, "Anchor", Anchor.Bottom);
        builder.AddComponentParameter(3, "Variant", DrawerVariant.Temporary);
        // Temporary with Overlay false lets the drawer slide in without dimming or blocking the
        // page behind it.
        builder.AddComponentParameter(4, "Overlay", false);
        builder.AddComponentParameter(5, "Elevation", 0);
        builder.AddComponentParameter(6, "Height", ToolbarHeight);
        builder.AddComponentParameter(7, "Width", "100%");
        // Places the toolbar one level below MudBlazor's drawer z-index, so other drawers stack
        // above it.
        builder.AddComponentParameter(8, "Style", "z-index: calc(var(--mud-zindex-drawer) - 1);");
        builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(drawer =>
        {
            drawer.OpenComponent<MudPaper>(10);
            drawer.AddComponentParameter(11, "Elevation", 0);
            drawer.AddComponentParameter(12, "Width", "100%");
            drawer.AddComponentParameter(13, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudToolBar>(14);
                paper.AddComponentParameter(15, "Class", "justify-center");
                // nowrap keeps all toolbar buttons on one centered line instead of wrapping into a
                // second row inside the 64px height.
                paper.AddComponentParameter(16, "Style", "flex-wrap: nowrap;");
                paper.AddComponentParameter(17, "ChildContent", (RenderFragment)(bar =>
                {
                    switch (LayoutViewModel.BarMode)
                    {
                        case ToolBarMode.Call:
                            bar.OpenComponent<CallToolBar>(18);
                            bar.CloseComponent();
                            break;
                        case ToolBarMode.Camera:
                            bar.OpenComponent<CameraToolBar>(19);
                            bar.CloseComponent();
                            break;
                    }
                }));
                paper.CloseComponent();
            }));
            drawer.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("shared", new[] { "toolbar" });

        SetBindingContext(LayoutViewModel);

        // Re-renders only when BarMode changes, which is the property that decides both the
        // drawer's visibility and which toolbar it shows.
        LayoutViewModel.RegisterPropertyChangedCallback(nameof(LayoutViewModel.BarMode), InvokeStateHasChanged);
    }

    public new void Dispose()
    {
        // Removes the exact callback registered in OnInitialized, so a disposed toolbar no longer
        // receives BarMode changes.
        LayoutViewModel.RemovePropertyChangedCallback(nameof(LayoutViewModel.BarMode), InvokeStateHasChanged);

        base.Dispose();
    }
}
