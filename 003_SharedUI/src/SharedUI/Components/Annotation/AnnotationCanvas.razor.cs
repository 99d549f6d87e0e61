/*
 * Overlays an annotation canvas on a video or image element, turning mouse input into annotation
 * items with points normalized to the displayed media area and passing finished items to the view
 * model. RefreshAsync finds the media element through JS interop, hooks JS callbacks for metadata,
 * time updates and resizes, reads the media's intrinsic size, and then GetVideoRectsAsync measures
 * the on-screen rectangles. The coordinate helpers use those rectangles: _videoElementRect,
 * _videoRect and _canvasHelperRect. Drawing is driven by _redrawCount, which input and layout code
 * raise and OnRenderFrameAsync counts down. Three semaphores serialize connecting, refreshing and
 * renderer access, and the renderer exists only after the first render.
 */
using Blazor.Extensions;
using Blazor.Extensions.Canvas;
using Blazor.Extensions.Canvas.Canvas2D;
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using MudBlazor.Interop;
using System.Drawing;
using System.Text.RegularExpressions;
using Selrodex.UnifiedClient.SharedUI.Components.Canvas;
using Size = System.Drawing.Size;

namespace Selrodex.UnifiedClient.SharedUI.Components.Annotation
{
    public partial class AnnotationCanvas : NowComponent, IAsyncDisposable
    {
        #region Injections

        [Inject]
        private IJSRuntime JS { get; set; }

        #endregion Injections

        #region Parameters

        [Parameter]
        public string UserId { get; set; } = string.Empty;

        [Parameter]
        public string VideoId { get; set; } = string.Empty;

        [Parameter]
        public string VideoContainerId { get; set; } = string.Empty;

        [Parameter]
        public string ImageId { get; set; } = string.Empty;

        [Parameter]
        [EditorRequired]
        public IAnnotationCanvasViewModel ViewModel { get; set; }

        [Parameter]
        public ScalingMode ScalingMode { get; set; } = ScalingMode.Stretch;

        [Parameter]
        public bool EnableInput { get; set; } = true;

        [Parameter]
        public bool EnableDrawing { get; set; } = true;

        [Parameter]
        public EventCallback OnClick { get; set; }

        [Parameter]
        public EventCallback OnTextChanged { get; set; }

        [Parameter]
        public IStreamPanZoomViewModel? StreamPanZoomViewModel { get; set; }
        #endregion Parameters

        #region Private Fields

        private IJSObjectReference? _videoRef;
        private IJSObjectReference? _imageRef;

        private BECanvasComponent _canvasRef;
        private AnnotationRenderer? _renderer;

        private MudTextField<string> _textFieldRef;
        private CanvasHelper _canvasHelperRef;
        /// <summary>
        /// Page-space rect of the CanvasHelper div, subtracted in GetDrawingPoint so the text box
        /// is placed relative to that div.
        /// </summary>
        private BoundingClientRect _canvasHelperRect = new BoundingClientRect();

        private DotNetObjectReference<AnnotationCanvas> _thisDotNetRef;
        private IJSObjectReference _annotationCanvasModule;

        private const string ConnectLoadedMetadataEventFunction = "ConnectLoadedMetadataEvent";
        private const string ConnectTimeUpdateEventFunction = "ConnectTimeUpdateEvent";
        private const string ConnectResizeEventFunction = "ConnectResizeEvent";
        private const string DisconnectVideoEventFunction = "DisconnectVideoEvent";

        private const string LoadedMetadataEvent = "loadedmetadata";
        private const string TimeUpdateEvent = "timeupdate";
        private const string ResizeEvent = "resize";

        private IJSObjectReference? _loadedMetadataCallback;
        private IJSObjectReference? _timeUpdateCallback;
        private IJSObjectReference? _resizeCallback;

        /// <summary>
        /// Page-space bounding rect of the media element, rounded to whole pixels; mouse client
        /// coordinates are offset by its Left/Top.
        /// </summary>
        private RectangleF _videoElementRect;
        /// <summary>
        /// Area the media actually occupies, relative to the element's top-left, after applying
        /// ScalingMode; all annotation points are normalized against it.
        /// </summary>
        private RectangleF _videoRect;

        private string _text = string.Empty;
        private string _textStyle = string.Empty;
        private string _textBorderColor = string.Empty;
        private string _textSizePx = "20px";

        /// <summary>
        /// Guards the view-model callback registration so OnParametersSetAsync, which runs on every
        /// parameter update, registers only once.
        /// </summary>
        private bool _registered;
        private bool _isMouseDown;
        private bool _showText;
        /// <summary>
        /// Set when a mouse-down opened or closed the text box, so the click event that follows is
        /// not forwarded to OnClick.
        /// </summary>
        private bool _ignoreClick;
        private bool _hasVideo;
        /// <summary>
        /// Number of render frames still to draw; ForceRedraw sets 1, a new layout sets 2, and
        /// OnRenderFrameAsync decrements it after each draw.
        /// </summary>
        private int _redrawCount;

        private ScalingMode _lastScalingMode = ScalingMode.Stretch;

        private const float MinDistance = 5.0f;
        private const int TextFieldOffsetX = 14;
        private const int TextFieldOffsetY = 16;
        /// <summary>
        /// Format arguments are left, top, CSS colour and visibility of the absolutely positioned
        /// text box.
        /// </summary>
        private const string TextStyle = "position:absolute;left:{0}px;top:{1}px;color:{2};visibility:{3};";

        /// <summary>
        /// Annotation being built: the in-progress shape while the mouse is down, or the pending
        /// text item while the text box is open.
        /// </summary>
        AnnotationItemDM _item = new AnnotationItemDM();
        #endregion Private Fields

        #region Component Lifecycle

        protected override void OnInitialized()
        {
            // Passes RefreshAsync to the base component so viewport size changes re-measure the
            // media layout.
            InitializeTracking("annotation", "canvas");
            StartProcessingViewportSizeChanges(RefreshAsync);
            // The .NET reference handed to the JS module so it can call the JSInvokable methods
            // below.
            _thisDotNetRef = DotNetObjectReference.Create(this);

            // Subscribe to the zoom/pan events.
            if(this.StreamPanZoomViewModel != null)
            {
                this.StreamPanZoomViewModel.PanZoomUpdated += StreamPanZoomViewModel_PanZoomUpdated;
            }
        }

        protected override async Task OnParametersSetAsync()
        {
            // Registration needs a ViewModel, so it waits until a parameter set where one is
            // present.
            if (ViewModel != null && !_registered)
            {
                ViewModel.RegisterPropertyChangedCallback("Set", ForceRedraw);
                ViewModel.RegisterPropertyChangedCallback("Thickness", ForceRedraw);
                ViewModel.RegisterPropertyChangedCallback("Type", OnTypeChanged);
                ViewModel.RegisterPropertyChangedCallback("Color", OnColorChanged);
                _registered = true;
            }

            // ScalingMode changes the computed _videoRect, so a change since the last parameter
            // set triggers a full refresh.
            if (ScalingMode != _lastScalingMode)
            {
                _lastScalingMode = ScalingMode;
                await RefreshAsync();
            }

            // When input is turned off while the text box is open, the pending text is committed
            // and the box hidden.
            if (!EnableInput && _showText && ViewModel != null && ViewModel.Type == AnnotationTypeDM.Text)
            {
                await ClearTextAsync();
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // The canvas reference is only bound after the first render, which is why the
                // renderer is created here.
                if (_canvasRef != null)
                {
                    _renderer = new AnnotationRenderer(JS, _canvasRef, false);
                    _textSizePx = $"{ _renderer.TextSize}px";
                }
                _textStyle = string.Format(TextStyle, 0, 0, "white", "hidden");
                await RefreshAsync();
            }

            // Refocuses the text box after every render while it is shown.
            if (_showText && _textFieldRef != null)
                await _textFieldRef.FocusAsync();
        }

        public async ValueTask DisposeAsync()
        {
            // Unsubscribe to zoom/pan events.
            if(this.StreamPanZoomViewModel != null)
            {
                this.StreamPanZoomViewModel.PanZoomUpdated -= StreamPanZoomViewModel_PanZoomUpdated;
            }

            if (_canvasHelperRef != null)
            {
                await _canvasHelperRef.StopAsync();
            }

            // Taken so the renderer is not disposed while OnRenderFrameAsync or GetVideoRectsAsync
            // is using it.
            await rendererSemaphore.WaitAsync();
            try
            {
                if (_renderer != null)
                {
                    _renderer.Dispose();
                    _renderer = null;
                }
            }
            finally
            {
                rendererSemaphore.Release();
            }

            // Passing true also disposes the imported JS module after the event handlers are
            // detached.
            await DisconnectCallbackAsync(true);

            if (_thisDotNetRef != null)
            {
                _thisDotNetRef.Dispose();
                _thisDotNetRef = null;
            }

            // Clearing EnableInput makes any mouse-down arriving during teardown do nothing.
            EnableInput = false;

            if (ViewModel != null && _registered)
            {
                ViewModel.RemovePropertyChangedCallback("Set", ForceRedraw);
                ViewModel.RemovePropertyChangedCallback("Thickness", ForceRedraw);
                ViewModel.RemovePropertyChangedCallback("Type", OnTypeChanged);
                ViewModel.RemovePropertyChangedCallback("Color", OnColorChanged);
                _registered = false;
            }

            Dispose();
        }
        #endregion Component Lifecycle

        #region Public Properties

        public bool HasVideo
        {
            get => _hasVideo;
            // Only a false-to-true change does anything; it starts a refresh on a background task
            // without awaiting it.
            set
            {
                if (value != _hasVideo)
                {
                    _hasVideo = value;
                    if (_hasVideo)
                        _ = Task.Run(async () => { await RefreshAsync(); });
                }
            }
        }

        public bool IsShowingTextBox => _showText;

        /// <summary>
        /// Whitespace-only text does not count as unsaved, matching the rule that such text is
        /// never committed.
        /// </summary>
        public bool HasUnsavedText => _showText && !string.IsNullOrWhiteSpace(_text);
        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Flips the parameter only; the refresh happens once OnParametersSetAsync sees it differ
        /// from _lastScalingMode.
        /// </summary>
        public void ToggleScalingMode()
        {
            ScalingMode = ScalingMode == ScalingMode.Stretch ? ScalingMode.Fit : ScalingMode.Stretch;
        }
        #endregion Public Methods

        #region Event Callbacks

        /// <summary>
        /// Requests one redraw on the next render frame instead of drawing immediately.
        /// </summary>
        private void ForceRedraw()
        {
            _redrawCount = 1;
        }

        /// <summary>
        /// Leaving the Text type commits any open text box; _ignoreClick is reset so the next click
        /// reaches OnClick.
        /// </summary>
        private async void OnTypeChanged()
        {
            if (ViewModel != null && ViewModel.Type != AnnotationTypeDM.Text && _showText)
            {
                await ClearTextAsync();
            }
            _ignoreClick = false;
        }

        private void OnColorChanged()
        {
            if (_showText && ViewModel != null)
            {
                var htmlColor = System.Drawing.ColorTranslator.ToHtml(ViewModel.Color);
                _textBorderColor = $"{htmlColor} !important;";
                // Rewrites only the colour declaration inside the existing style so the box keeps
                // its position and visibility.
                _textStyle = Regex.Replace(_textStyle, "color:.*?;", $"color:{htmlColor};");
                _item.Color = ViewModel.Color;
                this.InvokeStateHasChanged();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Serialized by refreshSemaphore. Connects the element and callbacks if needed, stores the
        /// intrinsic media size (videoWidth/videoHeight for video, naturalWidth/naturalHeight for
        /// an image, video taking precedence), then re-measures the layout.
        /// </summary>
        public async Task RefreshAsync()
        {
            await refreshSemaphore.WaitAsync();
            try
            {
                await ConnectCallbackAsync();

                if (ViewModel != null)
                {
                    if (_videoRef != null)
                    {
                        var width = await JS.InvokeAsync<int>("GetProperty", _videoRef, "videoWidth");
                        var height = await JS.InvokeAsync<int>("GetProperty", _videoRef, "videoHeight");
                        ViewModel.VideoSize = new Size(width, height);
                    }
                    else if (_imageRef != null)
                    {
                        var width = await JS.InvokeAsync<int>("GetProperty", _imageRef, "naturalWidth");
                        var height = await JS.InvokeAsync<int>("GetProperty", _imageRef, "naturalHeight");
                        ViewModel.VideoSize = new Size(width, height);
                    }
                }

                await GetVideoRectsAsync();
            }
            finally
            {
                refreshSemaphore.Release();
            }
        }

        /// <summary>
        /// Called from JS on the video's loadedmetadata event with the intrinsic size, so no extra
        /// size query is needed before re-measuring.
        /// </summary>
        [JSInvokable]
        public async Task OnLoadMetadata(int videoWidth, int videoHeight)
        {
            if (ViewModel != null)
                ViewModel.VideoSize = new Size(videoWidth, videoHeight);
            await GetVideoRectsAsync();
        }

        /// <summary>
        /// Called from JS on timeupdate; re-measures only when the reported element size differs
        /// from the last measured _videoElementRect, so ordinary playback ticks cost nothing.
        /// </summary>
        [JSInvokable]
        public async Task OnTimeUpdate(int width, int height)
        {
            if (width != _videoElementRect.Width || height != _videoElementRect.Height)
                await GetVideoRectsAsync();
        }

        [JSInvokable]
        public async Task OnVideoResize()
        {
            await RefreshAsync();
        }

        /// <summary>
        /// Runs only while HasVideo is true and no element reference exists yet. Lookup order is
        /// VideoContainerId, then VideoId, then ImageId. If the container has no video element yet,
        /// the reference stays null and a later refresh tries again.
        /// </summary>
        private async Task ConnectCallbackAsync()
        {
            await connectSemaphore.WaitAsync();
            try
            {
                if (HasVideo && _videoRef == null && _imageRef == null)
                {
                    if (!string.IsNullOrEmpty(VideoContainerId))
                    {
                        if (await JS.InvokeAsync<bool>("HasElementByParentIdAndName", VideoContainerId, "video"))
                            _videoRef = await JS.InvokeAsync<IJSObjectReference>("QueryElementByParentIdAndName", VideoContainerId, "video");
                    }
                    else if (!string.IsNullOrEmpty(VideoId))
                    {
                        _videoRef = await JS.InvokeAsync<IJSObjectReference>("GetElementById", VideoId);
                    }
                    else if (!string.IsNullOrEmpty(ImageId))
                    {
                        _imageRef = await JS.InvokeAsync<IJSObjectReference>("GetElementById", ImageId);
                    }

                    // The module is imported once and kept until disposal.
                    if (_annotationCanvasModule == null)
                        _annotationCanvasModule = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/Selrodex.UnifiedClient.SharedUI/Components/Annotation/AnnotationCanvas.razor.js?v=3");

                    // JS event callbacks are hooked only for a video; an image gets a reference
                    // but no event hooks.
                    if ((_annotationCanvasModule != null) && (_videoRef != null) && (_thisDotNetRef != null))
                    {
                        // Detaches any earlier handlers first so reconnecting does not leave
                        // duplicate listeners on the element.
                        await DisconnectCallbackAsync(false);

                        _loadedMetadataCallback = await _annotationCanvasModule.InvokeAsync<IJSObjectReference>(
                            ConnectLoadedMetadataEventFunction, _videoRef, _thisDotNetRef, "OnLoadMetadata");

                        _timeUpdateCallback = await _annotationCanvasModule.InvokeAsync<IJSObjectReference>(
                            ConnectTimeUpdateEventFunction, _videoRef, _thisDotNetRef, "OnTimeUpdate");

                        _resizeCallback = await _annotationCanvasModule.InvokeAsync<IJSObjectReference>(
                            ConnectResizeEventFunction, _videoRef, _thisDotNetRef, "OnVideoResize");
                    }
                }
            }
            catch(Exception ex)
            {
                // Interop failures are logged and swallowed; the finally block still releases the
                // semaphore so later refreshes are not blocked.
                Console.WriteLine("AnnotationCanvas.ConnectCallbackAsync: " +  ex.Message);   
            }
            finally
            {
                connectSemaphore.Release();
            }
        }

        /// <summary>
        /// Each handler is removed from the video element before its JS reference is disposed and
        /// cleared. Nothing happens without a module, and the module itself is kept unless
        /// disposeModule is true.
        /// </summary>
        private async Task DisconnectCallbackAsync(bool disposeModule)
        {
            if (_annotationCanvasModule != null)
            {
                if (_loadedMetadataCallback != null)
                {
                    await _annotationCanvasModule.InvokeVoidAsync(
                    DisconnectVideoEventFunction, _videoRef, LoadedMetadataEvent, _loadedMetadataCallback);

                    await _loadedMetadataCallback.DisposeAsync();
                    _loadedMetadataCallback = null;
                }

                if (_timeUpdateCallback != null)
                {
                    await _annotationCanvasModule.InvokeVoidAsync(
                        DisconnectVideoEventFunction, _videoRef, TimeUpdateEvent, _timeUpdateCallback);

                    await _timeUpdateCallback.DisposeAsync();
                    _timeUpdateCallback = null;
                }

                if (_resizeCallback != null)
                {
                    await _annotationCanvasModule.InvokeVoidAsync(
                        DisconnectVideoEventFunction, _videoRef, ResizeEvent, _resizeCallback);

                    await _resizeCallback.DisposeAsync();
                    _resizeCallback = null;
                }

                if (disposeModule)
                {
                    await _annotationCanvasModule.DisposeAsync();
                    _annotationCanvasModule = null;
                }
            }
        }

        /// <summary>
        /// Does nothing until the module, a media element, the renderer, the view model and a
        /// non-zero intrinsic size all exist, which also keeps the aspect-ratio division away from
        /// zero.
        /// </summary>
        private async Task GetVideoRectsAsync()
        {
            if (_annotationCanvasModule != null && (_videoRef != null || _imageRef != null) && _renderer != null && ViewModel != null && ViewModel.VideoSize.Width != 0 && ViewModel.VideoSize.Height != 0)
            {
                var vcRect = await JS.InvokeAsync<BoundingClientRect>("GetBoundingRect", _videoRef != null ? _videoRef : _imageRef);

                // Without a canvas helper an empty rect is used, so drawing points stay in
                // element-relative page coordinates.
                _canvasHelperRect = _canvasHelperRef != null ? await JS.InvokeAsync<BoundingClientRect>("GetBoundingRectById", _canvasHelperRef.DivId) : new BoundingClientRect();

                if (vcRect != null)
                {
                    _videoElementRect = new RectangleF(
                        (float)Math.Round(vcRect.Left),
                        (float)Math.Round(vcRect.Top),
                        (float)Math.Round(vcRect.Width),
                        (float)Math.Round(vcRect.Height));

                    _videoRect = new RectangleF(0, 0, _videoElementRect.Width, _videoElementRect.Height);
                    var videoAspectRatio = (float)ViewModel.VideoSize.Width / (float)ViewModel.VideoSize.Height;
                    var containerAspectRatio = _videoElementRect.Width / _videoElementRect.Height;

                    // Example: element 800x450 (ratio 1.78), video 640x480 (ratio 1.33). Under
                    // Stretch this branch gives width 600 with X=100, so _videoRect is 600x450 at
                    // (100,0). Under Fit the else branch gives height 800/1.33=600 with Y=-75, so
                    // _videoRect is 800x600 at (0,-75).
                    if ((ScalingMode == ScalingMode.Stretch && containerAspectRatio > videoAspectRatio) ||
                        (ScalingMode == ScalingMode.Fit && containerAspectRatio <= videoAspectRatio))
                    {
                        _videoRect.Width = _videoElementRect.Height * videoAspectRatio;
                        _videoRect.X = (_videoElementRect.Width - _videoRect.Width) / 2;
                    }
                    else
                    {
                        _videoRect.Height = _videoElementRect.Width / videoAspectRatio;
                        _videoRect.Y = (_videoElementRect.Height - _videoRect.Height) / 2;
                    }

                    // The element's own area at origin, in the same element-relative space as
                    // _videoRect.
                    RectangleF zeroedVideoContainerRect = new RectangleF(0, 0, _videoElementRect.Width, _videoElementRect.Height);
                    await rendererSemaphore.WaitAsync();
                    try
                    {
                        if (_renderer != null)
                        {
                            _renderer.VideoRect = _videoRect;
                            // With the Fit example above, the clipping rect is the visible 800x450
                            // and the clear rect is the full 800x600 from Y=-75.
                            _renderer.ClippingRect = RectangleF.Intersect(_videoRect, zeroedVideoContainerRect);
                            _renderer.ClearRect = RectangleF.Union(_videoRect, zeroedVideoContainerRect);
                        }
                    }
                    finally
                    {
                        rendererSemaphore.Release();
                    }
                    // Two frames are requested after a layout change rather than the single frame
                    // used for input.
                    _redrawCount = 2;
                    StateHasChanged();
                }
            }
        }

        private async void OnResizedAsync(Size size)
        {
            await GetVideoRectsAsync();
        }

        /// <summary>
        /// Maps a mouse position to 0..1 fractions of the displayed media. Example: with _videoRect
        /// 600x450 at (100,0), a click 400px right of the element's left edge gives
        /// X=(400-100)/600=0.5.
        /// </summary>
        private PointF GetAnnotationPoint(CanvasMouseArgs args)
        {
            var normPoint = new PointF((float)(args.ClientX - _videoElementRect.Left), (float)(args.ClientY - _videoElementRect.Top));
            return new PointF((normPoint.X - _videoRect.X) / _videoRect.Width, (normPoint.Y - _videoRect.Y) / _videoRect.Height);
        }

        /// <summary>
        /// Inverse of GetAnnotationPoint, giving page coordinates relative to the canvas helper
        /// div; the text box is positioned from this point.
        /// </summary>
        private PointF GetDrawingPoint(PointF point)
        {
            return new PointF(
                (float)(point.X * _videoRect.Width + _videoRect.X + _videoElementRect.Left - _canvasHelperRect.Left),
                (float)(point.Y * _videoRect.Height + _videoRect.Y + _videoElementRect.Top - _canvasHelperRect.Top));
        }

        /// <summary>
        /// Sums the segment lengths in normalized units and scales by the displayed width in
        /// pixels. Example: two points 0.005 apart on a 600px-wide video give 3px, which is below
        /// MinDistance. It returns 0 when ViewModel is null.
        /// </summary>
        private float GetDistance(AnnotationItemDM item)
        {
            float dist = 0;
            for (int i = 1; i < item.Points.Count; i++)
            {
                var pPrev = item.Points[i - 1];
                var p = item.Points[i];
                dist += (float)Math.Sqrt(Math.Pow(p.X - pPrev.X, 2) + Math.Pow(p.Y - pPrev.Y, 2));
            }
            return dist * (ViewModel != null ? _videoRect.Width : 0);
        }

        /// <summary>
        /// Freehand keeps every point. Other non-text shapes keep exactly two points, the start and
        /// the current end, replacing the end on each move.
        /// </summary>
        private void AddPoint(CanvasMouseArgs args)
        {
            var point = GetAnnotationPoint(args);
            if (_item.Type == AnnotationTypeDM.Freehand)
            {
                _item.Points.Add(point);
            }
            else if (_item.Type != AnnotationTypeDM.Text)
            {
                if (_item.Points.Count == 1)
                    _item.Points.Add(point);
                else
                    _item.Points[1] = point;
            }
        }

        /// <summary>
        /// Always hides the box and clears the text. The item is added only when saving is allowed,
        /// the text is not blank and a view model exists; it is the _item created when the box was
        /// opened.
        /// </summary>
        public async Task ClearTextAsync(bool saveUnsavedText = true)
        {
            _showText = false;
            if (saveUnsavedText && !string.IsNullOrWhiteSpace(_text) && ViewModel != null)
            {
                _item.Text = _text;
                await ViewModel.AddItemAsync(_item);
                _redrawCount = 1;
            }
            _textStyle = string.Format(TextStyle, 0, 0, "white", "hidden");
            _text = string.Empty;
            this.StateHasChanged();
        }

        private async Task OnTextValueChanged()
        {
            if (_textFieldRef != null)
            {
                // A null field value is stored as empty so HasUnsavedText and the blank checks
                // keep working.
                _text = _textFieldRef.Value ?? string.Empty;
                await OnTextChanged.InvokeAsync();
            }
        }

        #region Mouse Events

        private void OnMouseClick(CanvasMouseArgs args)
        {
            // A click that follows a text-box mouse-down is swallowed once, and the flag is then
            // reset for the next click.
            if(!_ignoreClick)
            {
                if (OnClick.HasDelegate)
                {
                    OnClick.InvokeAsync();
                }
            }

            _ignoreClick = false;
        }

        private async void OnMouseDown(CanvasMouseArgs args)
        {
            if (ViewModel != null && EnableInput)
            {
                var offsetX = args.ClientX - _videoElementRect.Left;
                var offsetY = args.ClientY - _videoElementRect.Top;

                // Only presses inside the displayed media area start an annotation; letterbox bars
                // are ignored.
                if (offsetX >= _videoRect.Left &&
                    offsetX < _videoRect.Right &&
                    offsetY >= _videoRect.Top &&
                    offsetY < _videoRect.Bottom)
                {
                    if (ViewModel.Type == AnnotationTypeDM.Text)
                    {
                        // Each press inside the media toggles the text box: the first opens it at
                        // the press point, the next closes it and commits non-blank text.
                        _showText = !_showText;
                        string activeTextStyle = string.Empty;
                        if (_showText)
                        {
                            var annotationPoint = GetAnnotationPoint(args);
                            _item = new AnnotationItemDM(ViewModel.Type, ViewModel.Color);
                            _item.Points.Add(annotationPoint);
                            var drawingPoint = GetDrawingPoint(annotationPoint);
                            var htmlColor = System.Drawing.ColorTranslator.ToHtml(ViewModel.Color);
                            _textBorderColor = $"{htmlColor} !important;";
                            // The box is shifted up and left by fixed pixel offsets from the
                            // drawing point.
                            activeTextStyle = string.Format(
                                TextStyle,
                                drawingPoint.X - TextFieldOffsetX,
                                drawingPoint.Y - TextFieldOffsetY,
                                htmlColor,
                                "visibile");
                        }
                        else if (!string.IsNullOrWhiteSpace(_text))
                        {
                            _item.Text = _text;
                            await ViewModel.AddItemAsync(_item);
                        }
                        _text = string.Empty;
                        _textStyle = _showText ? activeTextStyle : string.Format(TextStyle, 0, 0, "white", "hidden");
                        _ignoreClick = true;
                        this.StateHasChanged();
                    }
                    else
                    {
                        // Shapes start here. OnMouseMove extends them, and OnMouseUp decides
                        // whether to keep them.
                        _isMouseDown = true;
                        _item = new AnnotationItemDM(ViewModel.Type, ViewModel.Color);
                        _item.Points.Add(GetAnnotationPoint(args));
                    }
                    _redrawCount = 1;
                }
                else if (ViewModel.Type == AnnotationTypeDM.Text && _showText)
                {
                    await ClearTextAsync();
                }
            }
        }

        private void OnMouseMove(CanvasMouseArgs args)
        {
            if (_isMouseDown)
            {
                AddPoint(args);
                _redrawCount = 1;
            }
        }

        /// <summary>
        /// Adds the release point. Strokes shorter than MinDistance pixels are discarded, and their
        /// preview is erased by an extra redraw.
        /// </summary>
        private async void OnMouseUp(CanvasMouseArgs args)
        {
            if (_isMouseDown)
            {
                AddPoint(args);
                if (GetDistance(_item) > MinDistance)
                {
                    if (ViewModel != null)
                        await ViewModel.AddItemAsync(_item);
                }
                else
                {
                    _item.Points.Clear();
                    _redrawCount = 1;
                }
                _isMouseDown = false;
            }

            if (_showText && _textFieldRef != null)
                await _textFieldRef.FocusAsync();
        }

        /// <summary>
        /// Draws only when a redraw is pending. The in-progress item is passed only while the mouse
        /// is down, so a finished stroke appears only through ViewModel.Set.
        /// </summary>
        private async Task OnRenderFrameAsync()
        {
            await rendererSemaphore.WaitAsync();
            try
            {
                if (EnableDrawing && ViewModel != null && _renderer != null && _redrawCount > 0)
                {
                    _renderer.LineThickness = ViewModel.Thickness;
                    await _renderer.DrawAnnotationSetAsync(ViewModel.Set, _isMouseDown ? _item : null);
                    _redrawCount--;
                }
            }
            finally
            {
                rendererSemaphore.Release();
            }
        }
        #endregion Mouse Events

        /// <summary>
        /// Handles the pan zoom updated event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">The event args.</param>
        private async void StreamPanZoomViewModel_PanZoomUpdated(object? sender, EventArgs args)
        {
            // Pan or zoom changes the element's on-screen rect, so the layout is re-measured
            // before re-rendering.
            await RefreshAsync();
            this.InvokeStateHasChanged();
        }
        #endregion Private Methods

        /// <summary>
        /// Serializes ConnectCallbackAsync so concurrent refreshes cannot look up elements or
        /// attach handlers twice.
        /// </summary>
        SemaphoreSlim connectSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Serializes RefreshAsync as a whole.
        /// </summary>
        SemaphoreSlim refreshSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Guards every use of _renderer: drawing, setting rects and disposal.
        /// </summary>
        SemaphoreSlim rendererSemaphore = new SemaphoreSlim(1, 1);
    }
}
