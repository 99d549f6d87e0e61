/*
 * Overlays a play icon in the bottom-right corner of a video thumbnail. The icon is white only
 * when ThumbnailState is Loaded.
 */
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.ImageThumbnails;

public class VideoThumbnailIcon : NowComponent
{
    [Parameter] [EditorRequired] public KnowledgeItemThumbnailStateDM ThumbnailState { get; set; }

    /// <summary>
    /// Like the lock badge, this relies on a positioned parent to anchor the absolute placement.
    /// </summary>
    private string IconStyle =>
        $"position: absolute; bottom: 3%; right: 3%; color: {IconColor}; " +
        "width: 30px; height: 30px; min-height: 30px";

    /// <summary>
    /// For any state but Loaded this yields an empty string, producing "color: ;". The browser
    /// drops that invalid declaration, so the icon keeps its inherited color.
    /// </summary>
    private string IconColor => ThumbnailState.Equals(KnowledgeItemThumbnailStateDM.Loaded) ? "white" : string.Empty;

    protected override void OnInitialized()
    {
        InitializeTracking("collection", "imageThumbnails", "videoThumbnailIcon");
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        const string playIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M12,2C6.48,2,2,6.48,2,12s4.48,10,10,10s10-4.48,10-10S17.52,2,12,2z M9.5,16.5v-9l7,4.5L9.5,16.5z\"/></g>";

        builder.OpenComponent<MudIcon>(0);
        builder.AddComponentParameter(1, "Icon", playIcon);
        builder.AddComponentParameter(2, "Style", IconStyle);
        builder.CloseComponent();
    }
}
