/*
 * Renders the actual thumbnail image as a MudImage of the given Width and Height, cropped to fill
 * that box and centered. Clicks on the image run OnImageClicked, which raises the parent's
 * OnClick.
 */
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.ImageThumbnails;

public class WithImageThumbnail : NowComponent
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
    /// BasicThumbnail always supplies this, wrapping its own OnClick.
    /// </summary>
    [Parameter] [EditorRequired] public EventCallback OnClick { get; set; }

    protected override void OnInitialized()
    {
        InitializeTracking("collection", "imageThumbnails", "with");
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudImage>(0);
        builder.AddComponentParameter(1, "Src", Src);
        builder.AddComponentParameter(2, "Width", (int?)Width);
        builder.AddComponentParameter(3, "Height", (int?)Height);
        builder.AddComponentParameter(4, "Class", Class);
        builder.AddComponentParameter(5, "Style", Style);
        // Registered under the lowercase name onclick as a Func<Task>, so a click runs
        // OnImageClicked.
        builder.AddComponentParameter(6, "onclick", new Func<Task>(() => OnImageClicked()));
        // Cover with a centered position fills the whole Width×Height box and crops whatever
        // sticks out evenly on both sides, so differing aspect ratios never leave empty bands.
        builder.AddComponentParameter(7, "ObjectFit", ObjectFit.Cover);
        builder.AddComponentParameter(8, "ObjectPosition", ObjectPosition.Center);
        builder.CloseComponent();
    }
    
    private async Task OnImageClicked()
    {
        // Awaiting means any exception from the parent's handler surfaces here, within the click
        // handling.
        await OnClick.InvokeAsync();
    }
}
