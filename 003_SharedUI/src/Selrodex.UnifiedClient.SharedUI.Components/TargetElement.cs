using Microsoft.AspNetCore.Components.Rendering;

namespace Selrodex.UnifiedClient.SharedUI.Components;

/// <summary>A named place in a list: its content inside an element whose id is the name, so it can be scrolled to.</summary>
public class TargetElement : ComponentBase
{
    [Parameter] public string Name { get; set; } = string.Empty;

    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", Name);
        builder.AddContent(2, ChildContent);
        builder.CloseElement();
    }
}
