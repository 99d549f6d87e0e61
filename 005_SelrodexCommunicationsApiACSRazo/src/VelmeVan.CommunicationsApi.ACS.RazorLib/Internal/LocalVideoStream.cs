/*
 * Local camera or screen video stream built on AbstractVideoStream, adding source switching,
 * flashlight control and recording support. CreateLocalVideoStreamAsync runs base initialization,
 * fetches and caches the media stream, and registers a JS "videoSourceChanged" callback. It then
 * reads the current source, marks screen sharing by comparing ids, queries flashlight support and
 * sets up renderers. OnVideoSourceChanged refreshes the source, the media stream and the
 * flashlight state under a lock, and raises VideoSourceChanged only after releasing it. JS
 * failures in switching, flashlight and recording calls are logged and swallowed rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

#nullable enable
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal
{
    internal class LocalVideoStream : AbstractVideoStream, ICloseableLocalVideoStream
    {
        private readonly ILogger _logger = Logging.LoggerFactory.CreateLogger<LocalVideoStream>();

        private readonly IDeviceManager _deviceManager;

        public event EventHandler? FlashlightEnabledChanged;
        public event EventHandler? FlashlightSupportedChanged;
        public event EventHandler<VideoSourceChangedEventArgs>? VideoSourceChanged;

        // Local video stream related.
        public event EventHandler? DisposeStarted;

        // State that must be accessed only from within the critical section (i.e., after
        // acquiring _objLock.)
        private readonly Dictionary<string, IJSObjectReference> _jsLocalVideoStreamCallbacks = [];

        /// <summary>
        /// Within this class only OnVideoSourceChanged takes this lock.
        /// </summary>
        private readonly SemaphoreSlim _objLock = new(1, 1);

        private readonly DotNetObjectReference<LocalVideoStream> _thisDotNetRef;

        // State that must be accessed only from within the critical section (i.e., after
        // acquiring _objLock.)
        private IJSObjectReference? _jsMediaStream;

        // Has this instance been disposed ?
        private bool _disposed;


        private LocalVideoStream(AcsModule acsModule,
            IDeviceManager deviceManager,
            IJSObjectReference jsLocalVideoStream, bool previewStream) : base(acsModule, jsLocalVideoStream,
            previewStream)
        {
            _deviceManager = deviceManager;
            _thisDotNetRef = DotNetObjectReference.Create(this);
        }

        /// <summary>
        /// Follows the current VideoSource, so the value changes after a source switch.
        /// </summary>
        public string Id => VideoSource.Id;

        public VideoDeviceInfo VideoSource { get; private set; }

        /// <summary>
        /// Computed once at initialization from sharedScreenId and not recomputed when the source
        /// changes.
        /// </summary>
        public bool IsScreenSharing { get; private set; }

        public bool IsFlashlightEnabled { get; private set; }
        public bool IsFlashlightSupported { get; private set; }

        public bool IsLocalVideoStream => !IsScreenSharing;

        /// <summary>
        /// Order of teardown: notify subscribers, unregister callbacks, release the media stream,
        /// call JS dispose on the video stream, run base disposal, then reset the flashlight flags.
        /// A second call does nothing.
        /// </summary>
        protected override async ValueTask DisposeAsyncCore()
        {
            if (!_disposed)
            {
                DisposeStarted?.Invoke(this, EventArgs.Empty);

                await RemoveCallbacks().ConfigureAwait(false);

                if (_jsMediaStream is not null)
                {
                    await _jsMediaStream
                        .DisposeAsync()
                        .ConfigureAwait(false);
                }

                await JSVideoStream
                        .InvokeVoidAsync("dispose")
                        .ConfigureAwait(false);

                await base
                    .DisposeAsyncCore()
                    .ConfigureAwait(false);

                IsFlashlightSupported = false;
                IsFlashlightEnabled = false;

                _thisDotNetRef.Dispose();

                _disposed = true;
            }
        }

        /// <summary>
        /// The constructor is private, so instances come only from here, already initialized.
        /// previewStream is passed through to the base class.
        /// </summary>
        public static async Task<LocalVideoStream> CreateLocalVideoStreamAsync(AcsModule acsModule,
            IDeviceManager deviceManager, IJSObjectReference jsLocalVideoStream, string sharedScreenId, CreateViewOptions? defaultViewOptions = null, bool previewStream = false)

        {
            var stream = new LocalVideoStream(acsModule, deviceManager, jsLocalVideoStream, previewStream);
            await stream.InitializeAsync(defaultViewOptions, sharedScreenId);
            return stream;
        }

        /// <summary>
        /// Returns true only if both JS calls ran. It returns false when the device manager is not
        /// the concrete DeviceManager, when no JS device info is found, when the device is already
        /// selected, or on a JSException. Example: with VideoSource.Id "cam1", a request for "cam1"
        /// logs a warning and returns false. VideoSource itself is not updated here;
        /// OnVideoSourceChanged refreshes it when JS reports videoSourceChanged.
        /// </summary>
        public async Task<bool> SwitchSourceAsync(VideoDeviceInfo videoDeviceInfo)
        {
            var switchSucceeded = false;
            if (_deviceManager is DeviceManager deviceManager)
            {
                try
                {
                    var jsVideoDeviceInfo =
                        await deviceManager.GetVideoDeviceInfoJSObjectReference(videoDeviceInfo);

                    if (jsVideoDeviceInfo is not null)
                    {
                        if (videoDeviceInfo.Id != VideoSource.Id)
                        {
                            await JSVideoStream.InvokeVoidAsync("disposeRawStream");
                            await JSVideoStream.InvokeVoidAsync("switchSource", jsVideoDeviceInfo);
                            switchSucceeded = true;
                        }
                        else
                        {
                            _logger.LogWarning(
                                "{MethodName}: Switch source ignored. Tried to switch to video device that is already selected.",
                                nameof(SwitchSourceAsync));
                        }
                    }
                }

                catch (JSException ex)
                {
                    _logger.LogError(ex, $"Exception in {nameof(SwitchSourceAsync)}");
                }
            }

            return switchSucceeded;
        }

        /// <summary>
        /// Acts only when a media stream is cached, the flashlight is supported and it is currently
        /// off. The flag changes and the event fires only after the JS call succeeds; on a
        /// JSException the error is logged and the state is left as it was.
        /// </summary>
        public async Task StartFlashlightAsync()
        {
            try
            {
                if (_jsMediaStream is not null && IsFlashlightSupported && !IsFlashlightEnabled)
                {
                    await acsModule.InvokeVoidAsync("startFlashlightAsync",_jsMediaStream);
                    IsFlashlightEnabled = true;
                    FlashlightEnabledChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (JSException ex)
            {
                _logger.LogError(ex, $"Exception in {nameof(StartFlashlightAsync)}");
            }
        }

        /// <summary>
        /// Mirror of StartFlashlightAsync, which requires the flashlight to be currently on.
        /// </summary>
        public async Task StopFlashlightAsync()
        {
            try
            {
                if (_jsMediaStream is not null && IsFlashlightSupported && IsFlashlightEnabled)
                {
                    await acsModule.InvokeVoidAsync("stopFlashlightAsync",_jsMediaStream);
                    IsFlashlightEnabled = false;
                    FlashlightEnabledChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (JSException ex)
            {
                _logger.LogError(ex, $"Exception in {nameof(StopFlashlightAsync)}");
            }
        }

        /// <summary>
        /// Closing is the same as disposing.
        /// </summary>
        public async Task CloseAsync() => await DisposeAsync().ConfigureAwait(false);

        /// <summary>
        /// The media stream must be fetched before flashlight support is queried, because
        /// GetIsFlashlightSupportedAsync returns false while _jsMediaStream is null. Renderers and
        /// views are set up last.
        /// </summary>
        private async Task InitializeAsync(CreateViewOptions? defaultViewOptions, string sharedScreenId)
        {
            await InitializeAsync();
            await GetMediaStreamAsync();

            await AddCallbacksAsync(_thisDotNetRef);

            var jsVideoDevice =
                await acsModule.GetPropertyAsync<IJSObjectReference>(JSVideoStream, "source");

            if (jsVideoDevice is not null)
            {
                VideoSource = await DeviceManager.CreateVideoDeviceInfoFromJSObjectReferenceAsync(acsModule,
                    jsVideoDevice);
                // An empty sharedScreenId never marks screen sharing; otherwise it is true only on
                // an exact id match.
                IsScreenSharing = !string.IsNullOrEmpty(sharedScreenId) && sharedScreenId == VideoSource.Id;
            }

            IsFlashlightSupported = await GetIsFlashlightSupportedAsync();
            // Raised on every initialization, even when support is false.
            FlashlightSupportedChanged?.Invoke(this, EventArgs.Empty);

            await InitializeAcsRenderersAndViewsAsync(defaultViewOptions);
        }

        [JSInvokable]
        public async Task OnVideoSourceChanged()
        {
            bool changed = false;
            try
            {
                //Prevent simultaneous calls:
                await _objLock.WaitAsync();

                var jsVideoDevice =
                    await acsModule.GetPropertyAsync<IJSObjectReference>(JSVideoStream, "source");

                if (jsVideoDevice is not null)
                {
                    var newDevice = await DeviceManager.CreateVideoDeviceInfoFromJSObjectReferenceAsync(acsModule,
                        jsVideoDevice);
                    if (VideoSource != newDevice)
                    {
                        VideoSource = newDevice;
                        changed = true;
                        if (_jsMediaStream is not null)
                        {
                            await _jsMediaStream
                                .DisposeAsync()
                                .ConfigureAwait(false);

                            _jsMediaStream = null;
                            // The enabled state belonged to the old media stream, so it is reset
                            // along with it; the event fires only if a stream was cached.
                            IsFlashlightEnabled = false;
                            FlashlightEnabledChanged?.Invoke(this, EventArgs.Empty);
                        }

                        await GetMediaStreamAsync();
                        IsFlashlightSupported = await GetIsFlashlightSupportedAsync();
                        FlashlightSupportedChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
            finally
            {
                _objLock.Release();
            }

            if (changed)
            {
                VideoSourceChanged?.Invoke(this, new VideoSourceChangedEventArgs(VideoSource));
            }
        }

        //This method is used by recording functionality
        public async Task<IJSObjectReference?> CreateJSRecordingMediaStreamManagerAsync(int width, int height)
        {
            IJSObjectReference? jsRecordingMediaStreamManager = null;
            try
            {
                await GetMediaStreamAsync();

                if (_jsMediaStream is not null)
                {
                    jsRecordingMediaStreamManager = await acsModule.InvokeAsync<IJSObjectReference>("createRecordingMediaStreamManager", _jsMediaStream, width, height);
                    await jsRecordingMediaStreamManager.InvokeVoidAsync("startDrawing");
                }
            }
            catch (JSException ex)
            {
                _logger.LogError(ex, $"Exception in {nameof(CreateJSRecordingMediaStreamManagerAsync)}");
                if (jsRecordingMediaStreamManager is not null)
                {
                    await jsRecordingMediaStreamManager.DisposeAsync();
                    jsRecordingMediaStreamManager = null;
                }
            }

            return jsRecordingMediaStreamManager;
        }

        private async Task AddCallbacksAsync(
            DotNetObjectReference<LocalVideoStream> dotNetRef)
        {
            var jsVideoSourceChanged = await acsModule.AddCallbackAsync(
                JSVideoStream,
                "videoSourceChanged",
                dotNetRef,
                nameof(OnVideoSourceChanged));

            // Dictionary.Add throws on a duplicate key, so this runs once per instance, during
            // initialization.
            _jsLocalVideoStreamCallbacks.Add("videoSourceChanged", jsVideoSourceChanged);
        }

        /// <summary>
        /// Each callback is unregistered from the JS stream before its handle is disposed; clearing
        /// the dictionary makes a repeated call a no-op.
        /// </summary>
        private async Task RemoveCallbacks()
        {
            foreach (var (item, jsCallback) in _jsLocalVideoStreamCallbacks)
            {
                await acsModule.RemoveCallbackAsync(JSVideoStream, item, jsCallback);
                await jsCallback.DisposeAsync();
            }

            _jsLocalVideoStreamCallbacks.Clear();
        }

        /// <summary>
        /// Lazy cache shared by initialization, source changes and recording; it fetches from JS
        /// only while the field is null.
        /// </summary>
        private async Task<IJSObjectReference> GetMediaStreamAsync()
        {
            if (_jsMediaStream is null)
            {
                _jsMediaStream = await acsModule.GetMediaStreamAsync(JSVideoStream);
            }

            return _jsMediaStream;
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so with no media stream the result is false and no JS
        /// call is made.
        /// </summary>
        private async Task<bool> GetIsFlashlightSupportedAsync()
        {
            return _jsMediaStream is not null &&
                   await acsModule.InvokeAsync<bool>("isFlashlightSupported", _jsMediaStream);
        }
    }
}
