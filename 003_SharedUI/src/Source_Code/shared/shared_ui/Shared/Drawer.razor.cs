using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System;
using Selrodex.UnifiedClient.SharedUI.Components;

namespace Selrodex.UnifiedClient.SharedUI.Shared;

public class Drawer : NowComponent, IDisposable
{
    /// <summary>
    /// Child content of component
    /// </summary>
    [Parameter, EditorRequired] public RenderFragment Child { get; set; }

    /// <summary>
    /// This optional event fires when the component is about to close, Trigger's a change event on the parent component.
    /// </summary>
    [Parameter]
    public EventCallback<bool> CurrentDrawerValueChanged { get; set; }

    /// <summary>
    /// Close button icon, if this drawer has a back button.
    /// </summary>
    [Parameter] public string CloseButtonIcon { get; set; } = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>";

    /// <summary>
    /// Parameter that controls where the drawer will be opened/closed use @bind-DrawerOpen
    /// for two-way binding.
    /// </summary>
    [Parameter, EditorRequired]
    public bool DrawerOpen { get; set; }

    /// <summary>
    /// Parameter for title
    /// </summary>
    [Parameter, EditorRequired]
    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// Content of the menu shown in the top row of the drawer.
    /// </summary>
    [Parameter]
    public RenderFragment MenuContent { get; set; }

    /// <summary>
    /// Additional content for the drawer.
    /// </summary>
    [Parameter]
    public RenderFragment AdditionalContent { get; set; }

    /// <summary>
    /// Drawer Variant - choose between Permanent, Persistent or Temprorary
    /// </summary>
    [Parameter]
    public DrawerVariant DrawerVariant { get; set; }

    /// <summary>
    /// Shows the top row with the back button, the title and the menu.
    /// </summary>
    [Parameter]
    public bool TopRow { get; set; } = true;

    [Parameter]
    public bool DisplayAboveDialog { get; set; } = false;

    [Parameter]
    public bool DisplayDrawerAtTop { get; set; } = false;

    private bool _drawerOpen = false;
    private int _elevation = 0;
    private DrawerVariant _drawerVariant = DrawerVariant.Temporary;

    /// <summary>
    /// Clip mode for the drawer container. The default mode is Always. 
    ///     Never   - drawer will be shown outside of the parent container
    ///     Always  - drawer will be hidden outside of the parent container
    ///     Docked  - drawer will only be hidden outside of the parent container if no other is docked
    /// </summary>
    [Parameter]
    public DrawerClipMode ClipMode { get; set; } = DrawerClipMode.Always;

    /// <summary>
    /// Based on layout will determine the width of the drawer. For mobile, 100% will be used.
    /// Otherwise, _defaultWidth will be used.
    /// </summary>
    private string _drawerWidth => LayoutViewModel.IsMobile ? "100%" : _defaultWidth;
    private const string _defaultWidth = "354px";

    /// <summary>
    /// Displaying above dialog is used for z styles
    /// </summary>
    private string _drawerStyle => (DisplayAboveDialog ? @"z-index: calc(var(--mud-zindex-dialog) + 3);" : (DisplayDrawerAtTop ? @"z-index: calc(var(--mud-zindex-appbar) + 4);" : @"z-index: calc(var(--mud-zindex-appbar) + 3);")) + " overflow: hidden;";

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<MudDrawer>(0);
        builder.AddComponentParameter(1, "Anchor", Anchor.Right);
        builder.AddComponentParameter(2, "ClipMode", ClipMode);
        builder.AddComponentParameter(3, "Overlay", false);
        builder.AddComponentParameter(4, "Elevation", _elevation);
        builder.AddComponentParameter(5, "Width", _drawerWidth);
        builder.AddComponentParameter(6, "Variant", DrawerVariant);
        builder.AddComponentParameter(7, "Style", _drawerStyle);
        builder.AddComponentParameter(8, "open", _drawerOpen);
        builder.AddComponentParameter(9, "openChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { _drawerOpen = value; }));
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(drawerBuilder => {
            if(TopRow) {
                drawerBuilder.OpenComponent<MudStack>(11);
                drawerBuilder.AddComponentParameter(12, "Row", true);
                drawerBuilder.AddComponentParameter(13, "Spacing", 2);
                drawerBuilder.AddComponentParameter(14, "AlignItems", (AlignItems?)AlignItems.Center);
                drawerBuilder.AddComponentParameter(15, "Class", "my-2");
                drawerBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(rowBuilder => {
                    rowBuilder.OpenComponent<BackButton>(17);
                    rowBuilder.AddComponentParameter(18, "CloseIcon", CloseButtonIcon);
                    rowBuilder.AddComponentParameter(19, "DismissComponent", true);
                    rowBuilder.AddComponentParameter(20, "TriggerDismissComponent", EventCallback.Factory.Create<bool>(this, CloseDrawer));
                    rowBuilder.CloseComponent();

                    rowBuilder.OpenComponent<MudText>(22);
                    rowBuilder.AddComponentParameter(23, "Typo", Typo.h6);
                    rowBuilder.AddComponentParameter(24, "Style", "line-height: 1.1em;");
                    rowBuilder.AddAttribute(25, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(26, Title)));
                    rowBuilder.CloseComponent();

                    rowBuilder.OpenComponent<MudSpacer>(28);
                    rowBuilder.CloseComponent();

                    if(MenuContent != null) {
                        rowBuilder.OpenComponent<MudMenu>(29);
                        rowBuilder.AddComponentParameter(30, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 8c1.1 0 2-.9 2-2s-.9-2-2-2-2 .9-2 2 .9 2 2 2zm0 2c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0 6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"/>");
                        rowBuilder.AddAttribute(31, "ChildContent", (RenderFragment)(menuBuilder => menuBuilder.AddContent(32, MenuContent)));
                        rowBuilder.CloseComponent();
                    }

                    if(AdditionalContent != null) {
                        rowBuilder.AddContent(33, AdditionalContent);
                    }
                }));
                drawerBuilder.CloseComponent();
            }

            drawerBuilder.OpenComponent<MudContainer>(34);
            drawerBuilder.AddComponentParameter(35, "Class", "flex-fill overflow-auto my-n1");
            drawerBuilder.AddComponentParameter(36, "Gutters", false);
            drawerBuilder.AddAttribute(37, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddContent(38, Child)));
            drawerBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        if(DrawerVariant == DrawerVariant.Temporary) {
            builder.OpenComponent<MudOverlay>(39);
            builder.AddComponentParameter(40, "AutoClose", true);
            builder.AddComponentParameter(41, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDrawer));
            builder.AddComponentParameter(42, "Visible", _drawerOpen);
            builder.AddComponentParameter(43, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { _drawerOpen = value; }));
            builder.CloseComponent();
        }
    }

    protected override void OnInitialized() {
        InitializeTracking("shared", "drawer");

        StartProcessingBreakpointChanges();
    }

    public new void Dispose() {
        base.Dispose();

    }

    protected override void OnParametersSet() {

        _drawerOpen = DrawerOpen;
        _drawerVariant = DrawerVariant;

        if(_drawerOpen) {
            _elevation = 6;
        } else {
            CloseDrawer();
        }
    }

    /// <summary>
    /// This closes the drawer, and executes the callback for the VM.
    /// </summary>
    public void CloseDrawer() {
        _drawerVariant = DrawerVariant.Temporary;
        _elevation = 0;
        _drawerOpen = false;
        if(DrawerOpen) {
            DrawerOpen = false;
            CurrentDrawerValueChanged.InvokeAsync(false);
        }
    }
}
