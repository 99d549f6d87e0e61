using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Selrodex.UnifiedClient.SharedUI.Components;

namespace Selrodex.UnifiedClient.SharedUI.Shared;

public class IndeterminateLoader : NowComponent
{
    /// <summary>
    /// Flag to determine if the progress indicator should be displayed in the middle of the component
    /// If displayed in middle, the component determines the middle using whatever component
    /// specifies in the ParentWidth and ParentHeight properties.
    /// </summary>
    [Parameter]
    public bool Centered { get; set; }

    /// <summary>
    /// If Centered is set to be true, this sets the width to the size in pixels of how
    /// wide the indeterminate loader is for the page. Used for horizontal middle alignment.
    ///
    /// Default value is 0.
    /// </summary>
    [Parameter]
    public int ParentWidth { get; set; }

    /// <summary>
    /// If Centered is set to be true, this sets the height to the size in pixels of how
    /// tall the indeterminate loader is for the page. Used for vertial middle alignment.
    ///
    /// Default value is 0.
    /// </summary>
    [Parameter]
    public int ParentHeight { get; set; }

    /// <summary>
    /// Optional text shown above the progress indicator.
    /// </summary>
    [Parameter]
    public string Title { get; set; } = string.Empty;

    private string OuterStyle {
        get => "text-align: center;" + ((Centered) ? $"width: {ParentWidth}px; height: {ParentHeight}px; padding-left: 0px; padding-right: 0px; display: flex; align-items: center;" : "");
    }

    private string InnerStyle {
        get => (Centered) ? "display: flex; justify-content: center;" : "";
    }

    private string InnerClass {
        get => (Centered) ? "" : "mt-10";
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "Style", OuterStyle);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(outerBuilder => {
            if(!string.IsNullOrEmpty(Title)) {
                outerBuilder.OpenComponent<MudText>(3);
                outerBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(5, Title)));
                outerBuilder.CloseComponent();
            }

            outerBuilder.OpenComponent<MudContainer>(6);
            outerBuilder.AddComponentParameter(7, "Style", InnerStyle);
            outerBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(innerBuilder => {
                innerBuilder.OpenComponent<MudProgressCircular>(9);
                innerBuilder.AddComponentParameter(10, "Class", InnerClass);
                innerBuilder.AddComponentParameter(11, "Indeterminate", true);
                innerBuilder.CloseComponent();
            }));
            outerBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized() {
        InitializeTracking("shared", "indeterminateLoader");
    }
}
