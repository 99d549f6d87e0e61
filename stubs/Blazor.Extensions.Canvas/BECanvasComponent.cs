// Stand-in for the Blazor.Extensions.Canvas package: the canvas component base and its 2D context factory.
using Blazor.Extensions.Canvas.Canvas2D;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Blazor.Extensions;

public abstract class BECanvasComponent : ComponentBase
{
    [Parameter] public long Width { get; set; }
    [Parameter] public long Height { get; set; }
    [Parameter] public string? Style { get; set; }

    [Inject] internal IJSRuntime JSRuntime { get; set; } = default!;

    public ElementReference CanvasReference { get; protected set; }
}

public static class CanvasContextExtensions
{
    public static async Task<Canvas2DContext> CreateCanvas2DAsync(this BECanvasComponent canvas)
    {
        var module = await canvas.JSRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/Blazor.Extensions.Canvas/canvas2d.js");
        return new Canvas2DContext(canvas, module);
    }
}
