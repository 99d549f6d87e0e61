/*
 * Chooses how a single image thumbnail is drawn from its ThumbnailState. Error and CheckedOut
 * states go to ImageErrorThumbnail with size, class, style and state but no Src or click handler,
 * so clicks do nothing there. Every other state goes to WithImageThumbnail, which shows Src and
 * forwards clicks back through this component's OnClick.
 */
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.ImageThumbnails;

public class BasicThumbnail : NowComponent
{
    /// <summary>
    /// The src of the image to end up displaying
    /// </summary>
    [Parameter] [EditorRequired] public string Src { get; set; } = string.Empty;
    [Parameter] [EditorRequired] public int Width { get; set; }
    [Parameter] [EditorRequired] public int Height { get; set; }
    [Parameter] [EditorRequired] public string Class { get; set; } = string.Empty;
    [Parameter] [EditorRequired] public string Style { get; set; } = string.Empty;
    /// <summary>
    /// Optional. If the parent sets no handler, InvokeAsync on the default EventCallback completes
    /// without doing anything.
    /// </summary>
    [Parameter] public EventCallback OnClick { get; set; }
    [Parameter] [EditorRequired] public KnowledgeItemThumbnailStateDM ThumbnailState { get; set; }

    protected override void OnInitialized()
    {
        InitializeTracking("collection", "imageThumbnails", "basic");
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Only these two states take the error path; Src is ignored for them.
        if (ThumbnailState == KnowledgeItemThumbnailStateDM.Error || ThumbnailState == KnowledgeItemThumbnailStateDM.CheckedOut)
        {
            builder.OpenComponent<ImageErrorThumbnail>(0);
            builder.AddComponentParameter(1, "Width", Width);
            builder.AddComponentParameter(2, "Height", Height);
            builder.AddComponentParameter(3, "Class", Class);
            builder.AddComponentParameter(4, "Style", Style);
            builder.AddComponentParameter(5, "ThumbnailState", ThumbnailState);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<WithImageThumbnail>(6);
        builder.AddComponentParameter(7, "Src", Src);
        builder.AddComponentParameter(8, "Width", Width);
        builder.AddComponentParameter(9, "Height", Height);
        builder.AddComponentParameter(10, "Class", Class);
        builder.AddComponentParameter(11, "Style", Style);
        // The click is wrapped in OnThumbnailClicked, not passed straight through, so the child
        // always gets a handler bound to this component.
        builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create(this, OnThumbnailClicked));
        builder.CloseComponent();
    }

    private async Task OnThumbnailClicked()
    {
        await OnClick.InvokeAsync();
    }
}
