/*
 * Wraps a full-size, absolutely positioned div around child content and hands it to a JavaScript
 * module that drives rendering and input for it. After the first render the component imports the
 * module, passes it the div id and a .NET reference, then starts the render loop on the returned
 * handle. The module calls the JSInvokable methods, which forward resize, frame and mouse events
 * to the matching EventCallback parameters. DisposeAsync stops the loop before releasing the
 * handle, module and .NET reference.
 */
using System.Drawing;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.SharedUI.Components.Canvas
{
    public class CanvasHelper : NowComponent, IAsyncDisposable
    {
        private const string JsPath = "./_content/Selrodex.UnifiedClient.SharedUI/Components/Canvas/CanvasHelper.razor.js?v=1"; // $Version$

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "id", _id);
            __builder.AddAttribute(2, "style", "width: 100%; height: 100%; position: absolute");
            __builder.AddContent(3, ChildContent);
            __builder.CloseElement();
        }

        [Parameter]
        public RenderFragment ChildContent { get; set; }
        [Parameter]
        public EventCallback<Size> OnResized { get; set; }
        [Parameter]
        public EventCallback<double> OnRenderFrame { get; set; }
        [Parameter]
        public EventCallback<CanvasMouseArgs> OnClick { get; set; }
        [Parameter]
        public EventCallback<CanvasMouseArgs> OnMouseDown { get; set; }
        [Parameter]
        public EventCallback<CanvasMouseArgs> OnMouseUp { get; set; }
        [Parameter]
        public EventCallback<CanvasMouseArgs> OnMouseMove { get; set; }
        public string DivId { get { return _id; } }

        [Inject]
        private IJSRuntime JS { get; set; }
        private static int idCounter = 0;
        /// <summary>
        /// Each instance takes the next static counter value, so the first is canvasHelper1 and the
        /// second canvasHelper2; initCanvas receives this id.
        /// </summary>
        private string _id = $"canvasHelper{++idCounter}";
        private IJSObjectReference? _jsModule;
        private IJSObjectReference? _canvasHelper;
        private DotNetObjectReference<CanvasHelper>? _dotNetRef;
        private DateTime _lastRender;

        #region Lifecycle

        protected override void OnInitialized()
        {
            InitializeTracking(
                "canvas",
                "helper");
        }

        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            // The div exists in the DOM only after rendering, and this guard keeps later renders
            // from importing the module and starting the loop again.
            if (firstRender)
            {
                _jsModule = await JS.InvokeAsync<IJSObjectReference>("import", JsPath);

                if (_jsModule != null)
                {
                    // The script uses this reference to call the JSInvokable methods below;
                    // DisposeAsync releases it.
                    _dotNetRef = DotNetObjectReference.Create(this);
                    _canvasHelper = await _jsModule.InvokeAsync<IJSObjectReference>("initCanvas", _id, _dotNetRef);

                    if (_canvasHelper != null)
                    {
                        await _jsModule.InvokeVoidAsync("startRendering", _canvasHelper);
                    }
                }
            }
        }
        public async Task StopAsync()
        {
            // Without both the module and the handle the loop was never started, so there is
            // nothing to stop.
            if (_jsModule != null && _canvasHelper != null)
            {
                await _jsModule.InvokeVoidAsync("stopRendering", _canvasHelper);
            }
        }

        public async ValueTask DisposeAsync()
        {
            // If the JS connection is already gone, JSDisconnectedException is swallowed and the
            // .NET reference is still disposed.
            try
            {
                await StopAsync();
                if (_canvasHelper != null)
                {
                    await _canvasHelper.DisposeAsync();
                }
                if (_jsModule != null)
                {
                    await _jsModule.DisposeAsync();
                }
            }
            catch (JSDisconnectedException)
            {
            }
            _dotNetRef?.Dispose();
        }

        #endregion

        #region JSInvokables

        [JSInvokable]
        public async Task OnResizeAsync(int width, int height)
        {
            Size newSize = new Size(width, height);
            await OnResized.InvokeAsync(newSize);
        }

        [JSInvokable]
        public async ValueTask OnRenderFrameAsync(float timeStamp)
        {
            // The reciprocal of seconds since the previous frame, e.g. 0.016 s gives 62.5; on the
            // first frame _lastRender is still default, so the value is near zero.
            double framesPerSecond = 1 / (DateTime.Now - _lastRender).TotalSeconds;
            _lastRender = DateTime.Now;
            await OnRenderFrame.InvokeAsync(framesPerSecond);
        }

        [JSInvokable]
        public async Task OnClickAsync(CanvasMouseArgs args)
        {
            await OnClick.InvokeAsync(args);
        }

        [JSInvokable]
        public async Task OnMouseDownAsync(CanvasMouseArgs args)
        {
            await OnMouseDown.InvokeAsync(args);
        }

        [JSInvokable]
        public async Task OnMouseUpAsync(CanvasMouseArgs args)
        {
            await OnMouseUp.InvokeAsync(args);
        }

        [JSInvokable]
        public async Task OnMouseMoveAsync(CanvasMouseArgs args)
        {
            await OnMouseMove.InvokeAsync(args);
        }
        #endregion
    }
}
