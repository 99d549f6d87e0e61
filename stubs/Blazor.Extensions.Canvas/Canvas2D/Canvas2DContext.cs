// Stand-in for the Blazor.Extensions.Canvas package: a CanvasRenderingContext2D driven through JS interop, with batching.
using Microsoft.JSInterop;

namespace Blazor.Extensions.Canvas.Canvas2D;

public enum TextAlign { Start, End, Left, Right, Center }
public enum TextBaseline { Top, Hanging, Middle, Alphabetic, Ideographic, Bottom }
public enum LineCap { Butt, Round, Square }
public enum LineJoin { Miter, Round, Bevel }

public class TextMetrics
{
    public double Width { get; set; }
}

public class Canvas2DContext : IDisposable
{
    private readonly BECanvasComponent _canvas;
    private readonly IJSObjectReference _module;
    private List<object[]>? _batch;

    internal Canvas2DContext(BECanvasComponent canvas, IJSObjectReference module)
    {
        _canvas = canvas;
        _module = module;
    }

    public Task SetFillStyleAsync(string value) => SetAsync("fillStyle", value);
    public Task SetStrokeStyleAsync(string value) => SetAsync("strokeStyle", value);
    public Task SetFontAsync(string value) => SetAsync("font", value);
    public Task SetTextAlignAsync(TextAlign value) => SetAsync("textAlign", value.ToString().ToLowerInvariant());
    public Task SetTextBaselineAsync(TextBaseline value) => SetAsync("textBaseline", value.ToString().ToLowerInvariant());
    public Task SetLineWidthAsync(float value) => SetAsync("lineWidth", value);
    public Task SetLineCapAsync(LineCap value) => SetAsync("lineCap", value.ToString().ToLowerInvariant());
    public Task SetLineJoinAsync(LineJoin value) => SetAsync("lineJoin", value.ToString().ToLowerInvariant());

    public Task SaveAsync() => CallAsync("save");
    public Task RestoreAsync() => CallAsync("restore");
    public Task BeginPathAsync() => CallAsync("beginPath");
    public Task ClosePathAsync() => CallAsync("closePath");
    public Task MoveToAsync(double x, double y) => CallAsync("moveTo", x, y);
    public Task LineToAsync(double x, double y) => CallAsync("lineTo", x, y);
    public Task QuadraticCurveToAsync(double cpx, double cpy, double x, double y) => CallAsync("quadraticCurveTo", cpx, cpy, x, y);
    public Task EllipseAsync(double x, double y, double radiusX, double radiusY, double rotation, double startAngle, double endAngle) =>
        CallAsync("ellipse", x, y, radiusX, radiusY, rotation, startAngle, endAngle);
    public Task RectAsync(double x, double y, double width, double height) => CallAsync("rect", x, y, width, height);
    public Task ClearRectAsync(double x, double y, double width, double height) => CallAsync("clearRect", x, y, width, height);
    public Task ClipAsync() => CallAsync("clip");
    public Task StrokeAsync() => CallAsync("stroke");
    public Task FillTextAsync(string text, double x, double y) => CallAsync("fillText", text, x, y);

    public async Task<TextMetrics> MeasureTextAsync(string text)
    {
        await FlushAsync();
        return await _module.InvokeAsync<TextMetrics>("measureText", _canvas.CanvasReference, text);
    }

    public Task BeginBatchAsync()
    {
        _batch ??= new List<object[]>();
        return Task.CompletedTask;
    }

    public async Task EndBatchAsync()
    {
        await FlushAsync();
        _batch = null;
    }

    public void Dispose() => _ = _module.DisposeAsync();

    private Task SetAsync(string property, object value) => Enqueue([property, true, new[] { value }]);

    private Task CallAsync(string method, params object[] args) => Enqueue([method, false, args]);

    private Task Enqueue(object[] call)
    {
        if (_batch != null)
        {
            _batch.Add(call);
            return Task.CompletedTask;
        }

        return _module.InvokeVoidAsync("apply", _canvas.CanvasReference, new[] { call }).AsTask();
    }

    private async Task FlushAsync()
    {
        if (_batch is { Count: > 0 })
        {
            var calls = _batch.ToArray();
            _batch.Clear();
            await _module.InvokeVoidAsync("apply", _canvas.CanvasReference, calls);
        }
    }
}
