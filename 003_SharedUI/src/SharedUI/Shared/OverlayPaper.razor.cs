/*
 * Renders caller content inside a MudPaper as an absolutely positioned overlay. Its width follows
 * Size and, for larger sizes, whether the layout is mobile. OnInitialized hands
 * HandleBreakpointChanged to the base component's breakpoint handling, and that handler stores the
 * width in _containerStyle. BuildRenderTree then joins that width, the IsVisible flag and the
 * caller's Style into one inline style.
 */
using System;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.WhiteLabelling;
using Selrodex.UnifiedClient.SharedUI.Components;

namespace Selrodex.UnifiedClient.SharedUI.Shared;

public class OverlayPaper : NowComponent, IDisposable
{
    [Parameter, EditorRequired] public RenderFragment Content { get; set; } = null!;
    [Parameter, EditorRequired] public bool IsVisible { get; set; }
    [Parameter] public string Style { get; set; } = string.Empty;
    [Parameter] public Size Size { get; set; } = Size.Large;
    /// <summary>
    /// Stays empty until HandleBreakpointChanged first runs. Until then the style string starts
    /// with a bare "; ".
    /// </summary>
    string _containerStyle = "";

    string ContainerVisibility => $"visibility: {(IsVisible ? "visible" : "hidden")}";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<style>\r\n    .overlay-container {\r\n        position: absolute;\r\n        z-index: 1133;\r\n        aspect-ratio: 3/2;\r\n        display: flex;\r\n        flex-direction: column;\r\n    }\r\n</style>\r\n\r\n");
        builder.OpenComponent<MudPaper>(1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenElement(3, "div");
            paper.AddAttribute(4, "id", BuildId("overlay"));
            paper.AddAttribute(5, "class", "overlay-container");
            // Caller Style comes last, so it can override the width or visibility set before it.
            // Hiding only changes visibility, so Content stays in the render tree while hidden.
            paper.AddAttribute(6, "style", $"{_containerStyle}; {ContainerVisibility}; {Style}");
            paper.AddContent(7, Content);
            paper.CloseElement();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
		InitializeTracking("shared", new[] { "overlayPaper" });
		StartProcessingBreakpointChanges(HandleBreakpointChanged);
    }

    public new void Dispose()
    {
    	base.Dispose();
    }

    /// <summary>
    /// Small gives 200px and Medium 240px on any device. Large, or any other size, gives 280px on
    /// mobile and 340px otherwise.
    /// </summary>
    private void HandleBreakpointChanged()
    {
        if (Size == Size.Small) {
            _containerStyle = "width: 200px";
        } else if (Size == Size.Medium) {
            _containerStyle = "width: 240px";
        } else if (LayoutViewModel.IsMobile) {
            _containerStyle = "width: 280px";
        } else {
            _containerStyle = "width: 340px";
        };
    }
}
