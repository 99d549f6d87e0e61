// Stand-in for the Blazor.Extensions.Canvas package: the <BECanvas> component rendering a real <canvas>.
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazor.Extensions.Canvas;

public class BECanvas : BECanvasComponent
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "canvas");
        builder.AddAttribute(1, "width", Width);
        builder.AddAttribute(2, "height", Height);
        builder.AddAttribute(3, "style", Style);
        builder.AddElementReferenceCapture(4, reference => CanvasReference = reference);
        builder.CloseElement();
    }
}
