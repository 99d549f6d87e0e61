/*
 * Draws a small, always-disabled MudFab carrying the lockIcon markup, pinned to the top-right
 * corner of a positioned parent. ThumbnailState is required by the parameter list, but the
 * rendering shown does not read it.
 */
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.ImageThumbnails;

public class FileLockedThumbnailIcon : NowComponent
{
    [Parameter] [EditorRequired] public KnowledgeItemThumbnailStateDM ThumbnailState { get; set; }

    /// <summary>
    /// Absolute positioning at 3% from top and right places the badge relative to the nearest
    /// positioned ancestor. The parent thumbnail container needs a position set for the badge to
    /// land on the image.
    /// </summary>
    private string IconStyle =>
        "position: absolute; top: 3%; right: 3%; background-color: rgba(0, 0, 0, 0.6); " +
        "color: white !important; width: 30px; height: 30px; min-height: 30px";

    protected override void OnInitialized()
    {
        InitializeTracking("collection", "imageThumbnails", "fileLockedThumbnailIcon");
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        const string lockIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M18 8h-1V6c0-2.76-2.24-5-5-5S7 3.24 7 6v2H6c-1.1 0-2 .9-2 2v10c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V10c0-1.1-.9-2-2-2zm-6 9c-1.1 0-2-.9-2-2s.9-2 2-2 2 .9 2 2-.9 2-2 2zm3.1-9H8.9V6c0-1.71 1.39-3.1 3.1-3.1 1.71 0 3.1 1.39 3.1 3.1v2z\"/>";

        builder.OpenComponent<MudFab>(0);
        builder.AddComponentParameter(1, "Size", Size.Small);
        builder.AddComponentParameter(2, "IconSize", Size.Medium);
        builder.AddComponentParameter(3, "Style", IconStyle);
        builder.AddComponentParameter(4, "StartIcon", lockIcon);
        // Disabled keeps the button from reacting to clicks, so it acts as a badge.
        builder.AddComponentParameter(5, "Disabled", true);
        builder.CloseComponent();
    }
}
