/*
 * Draws the placeholder used in place of an image when a thumbnail cannot be shown. It renders a
 * flat MudPaper box with exactly the given pixel size, faded to 40% opacity, with one large
 * centered icon. The Icon property picks the icon from ThumbnailState: CheckedOut gets
 * checked_out_Icon, and every other state, including Error from BasicThumbnail, gets regular_icon.
 */
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.ImageThumbnails;

public class ImageErrorThumbnail : NowComponent
{
    /// <summary>
    /// Not marked EditorRequired, so a caller that omits it gets the enum's default value and
    /// therefore regular_icon, unless that default is CheckedOut.
    /// </summary>
    [Parameter] public KnowledgeItemThumbnailStateDM ThumbnailState { get; set; }
    [Parameter] [EditorRequired] public string Class { get; set; } = string.Empty;
    [Parameter] [EditorRequired] public string Style { get; set; } = string.Empty;
    [Parameter] [EditorRequired] public int Width { get; set; }
    [Parameter] [EditorRequired] public int Height { get; set; }

    protected override void OnInitialized()
    {
        InitializeTracking("collection", "imageThumbnails", "error");
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", Class);
        // The caller's Style comes first, and the fixed layout is appended after a semicolon. For
        // example, "margin: 4px" becomes "margin: 4px; display: flex; …". An empty Style leaves a
        // harmless leading "; ". Because the fixed declarations come later, they win over any
        // duplicates in the caller's style.
        builder.AddComponentParameter(2, "Style", Style + "; display: flex; justify-content: center; align-items: center; border-width: 1px; opacity: 40%");
        // Integer sizes become CSS lengths, for example Width 120 becomes "120px".
        builder.AddComponentParameter(3, "Width", $"{Width}px");
        builder.AddComponentParameter(4, "Height", $"{Height}px");
        builder.AddComponentParameter(5, "Elevation", 0);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudIcon>(7);
            content.AddComponentParameter(8, "Icon", Icon);
            content.AddComponentParameter(9, "Size", Size.Large);
            // The inline 3rem font size sets the icon's rendered size on top of Size.Large.
            content.AddComponentParameter(10, "Style", "font-size: 3rem;");
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private string Icon
    {
        get
        {
            const string checked_out_Icon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M18 8h-1V6c0-2.76-2.24-5-5-5S7 3.24 7 6v2H6c-1.1 0-2 .9-2 2v10c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V10c0-1.1-.9-2-2-2zm-6 9c-1.1 0-2-.9-2-2s.9-2 2-2 2 .9 2 2-.9 2-2 2zm3.1-9H8.9V6c0-1.71 1.39-3.1 3.1-3.1 1.71 0 3.1 1.39 3.1 3.1v2z\"/>";
            const string regular_icon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M21.9,21.9l-8.49-8.49l0,0L3.59,3.59l0,0L2.1,2.1L0.69,3.51L3,5.83V19c0,1.1,0.9,2,2,2h13.17l2.31,2.31L21.9,21.9z M5,18 l3.5-4.5l2.5,3.01L12.17,15l3,3H5z M21,18.17L5.83,3H19c1.1,0,2,0.9,2,2V18.17z\"/></g>";
            // checked_out_Icon is the same markup as lockIcon in FileLockedThumbnailIcon, so
            // checked-out items look the same in both places.
            return ThumbnailState.Equals(KnowledgeItemThumbnailStateDM.CheckedOut) ? checked_out_Icon : regular_icon;
        }
    }
}
