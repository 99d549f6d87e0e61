/*
 * Wraps a canvas-backed media stream created by the JavaScript module, so .NET code can draw onto
 * the canvas and turn the stream into a local video stream. InitializeAsync asks the script for a
 * canvas reference and a stream reference and keeps both. The drawing methods, size changes and
 * CreateLocalVideoStreamAsync then pass those references back to the script. Disposal tells the
 * script to destroy the stream before releasing both references. Every script call except the
 * destroy call during disposal catches and logs JSException instead of throwing.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal
{
    using Microsoft.Extensions.Logging;
    using Microsoft.JSInterop;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading.Tasks;
    using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;

    internal class RawMediaStream : IRawMediaStream
    {
        private readonly ILogger _logger;
        private readonly AcsModule _acsModule;

        /// <summary>
        /// Canvas reference returned by createRawMediaStream; it is null before a successful
        /// InitializeAsync and after disposal, and every drawing method silently does nothing while
        /// it is null.
        /// </summary>
        private IJSObjectReference? _jsCanvas;

        /// <summary>
        /// Set only after the script call succeeds, so a failed InitializeAsync can be retried;
        /// disposal does not clear it, so calling InitializeAsync after CloseAsync does not create
        /// a new stream.
        /// </summary>
        private bool _initialized;
        private bool _disposed;

        /// <summary>
        /// Null until initialization succeeds and again after disposal; CreateLocalVideoStreamAsync
        /// and disposal both check it before using it.
        /// </summary>
        public IJSObjectReference? JsMediaStream { get; private set; }

        public RawMediaStream(AcsModule acsModule)
        {
            _logger = Logging.LoggerFactory.CreateLogger<RawMediaStream>();

            _acsModule = acsModule;
        }

        public async ValueTask DisposeAsync()
        {
            // Perform async cleanup.
            await DisposeAsyncCore().ConfigureAwait(false);

            // Suppress GC for this object.
            GC.SuppressFinalize(this);
        }

        protected virtual async ValueTask DisposeAsyncCore()
        {
            // The flag makes a second DisposeAsync or CloseAsync call a no-op.
            if (!_disposed)
            {
                // The script is told to destroy the stream before the .NET reference is disposed,
                // because a disposed reference can no longer be passed to JavaScript.
                if (JsMediaStream != null)
                {
                    // Destroy media stream on the JavaScript side
                    await _acsModule.InvokeVoidAsync("destroyRawMediaStream", [JsMediaStream]).ConfigureAwait(false);

                    // dispose media stream
                    await JsMediaStream.DisposeAsync().ConfigureAwait(false);
                    JsMediaStream = null;
                }
                
                if (_jsCanvas != null)
                {
                    // dispose canvas
                    await _jsCanvas.DisposeAsync().ConfigureAwait(false);
                    _jsCanvas = null;
                }
                
                _disposed = true;
            }
        }

        /// <summary>
        /// Target type for the createRawMediaStream result, whose two members carry the canvas and
        /// stream references.
        /// </summary>
        private sealed record CreateRawMediaStreamResult(IJSObjectReference JsCanvas, IJSObjectReference JsMediaStream);

        /// <summary>
        /// Width, height and the optional fps are passed straight to the script; a null fps is sent
        /// as null.
        /// </summary>
        public async Task InitializeAsync(int width, int height, int? fps = null)
        {
            if (!_initialized)
            {
                try
                {
                    var result = await _acsModule.InvokeAsync<CreateRawMediaStreamResult>("createRawMediaStream", width, height, fps);
                    _jsCanvas = result.JsCanvas;
                    JsMediaStream = result.JsMediaStream;
                    _initialized = true;
                }
                catch (JSException jsException)
                {
                    // The error is logged, not rethrown, so the caller cannot tell failure from
                    // success except by JsMediaStream still being null.
                    _logger.LogError(jsException, $"Exception in {nameof(InitializeAsync)}");
                }
            }
        }

        /// <summary>
        /// Closing is the same as disposing.
        /// </summary>
        public async Task CloseAsync()
        {
            await DisposeAsync();
        }

        /// <summary>
        /// Like the other canvas methods, this sends the canvas, the stream and requestFrame to the
        /// script; the stream reference may still be null if initialization failed.
        /// </summary>
        public async Task DrawRandomRectOnCanvasAsync(bool requestFrame = false)
        {
            if (_jsCanvas != null)
            {
                try
                {
                    await _acsModule.InvokeVoidAsync("drawRandomRectOnCanvas", _jsCanvas, JsMediaStream, requestFrame);
                }
                catch (JSException jsException)
                {
                    _logger.LogError(jsException, $"Exception in {nameof(DrawRandomRectOnCanvasAsync)}");
                }
            }
        }

        /// <summary>
        /// The -1 defaults for width and height are passed to the script unchanged.
        /// </summary>
        public async Task PutImageDataOnCanvasAsync(byte[] byteArray, int width = -1, int height = -1, bool requestFrame = false)
        {
            if (_jsCanvas != null)
            {
                try
                {
                    await _acsModule.InvokeVoidAsync("putImageDataOnCanvas", _jsCanvas, JsMediaStream, byteArray, width, height, requestFrame);
                }
                catch (JSException jsException)
                {
                    _logger.LogError(jsException, $"Exception in {nameof(PutImageDataOnCanvasAsync)}");
                }
            }
        }

        public async Task PutImageOnCanvasAsync(string imageid, int maxwidth, int maxheight, bool requestFrame = false)
        {
            if (_jsCanvas != null)
            {
                try
                {
                    await _acsModule.InvokeVoidAsync("putImageOnCanvas", _jsCanvas, JsMediaStream, imageid, maxwidth, maxheight, requestFrame);
                }
                catch (JSException jsException)
                {
                    _logger.LogError(jsException, $"Exception in {nameof(PutImageOnCanvasAsync)}");
                }
            }
        }

        public async Task UpdateCanvasSizeAsync(int width, int height, bool requestFrame = false)

        {
            if (_jsCanvas != null)
            {
                try
                {
                    await _acsModule.InvokeVoidAsync("updateCanvasSize", _jsCanvas, JsMediaStream, width, height, requestFrame);
                }
                catch (JSException jsException)
                {
                    _logger.LogError(jsException, $"Exception in {nameof(UpdateCanvasSizeAsync)}");
                }
            }
        }

        /// <summary>
        /// Returns null when there is no stream yet or when the module call throws a JSException,
        /// which is logged.
        /// </summary>
        internal async Task<IJSObjectReference?> CreateLocalVideoStreamAsync()
        {
            IJSObjectReference? localVideoStream = null;

            if (JsMediaStream != null)
            {
                try
                {
                    localVideoStream = await _acsModule.CreateLocalVideoStreamAsync(JsMediaStream);
                }
                catch (JSException jsException)
                {
                    _logger.LogError(jsException, $"Exception in {nameof(CreateLocalVideoStreamAsync)}");
                }
            }

            return localVideoStream;
        }
    }
}
