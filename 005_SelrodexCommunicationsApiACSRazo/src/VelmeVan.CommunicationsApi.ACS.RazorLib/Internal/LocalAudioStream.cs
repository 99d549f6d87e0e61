/*
 * Wraps a JavaScript local audio stream and keeps a cached browser media stream for it.
 * CreateLocalAudioStreamAsync builds the wrapper, then under a lock parses the JS mediaStreamType
 * into the enum, fetches the media stream and registers an "audioSourceChanged" callback routed to
 * OnAudioSourceChanged. When the source changes, the cached media stream is dropped and fetched
 * again before AudioSourceChanged is raised. Disposal raises DisposeStarted first, then
 * unregisters callbacks and releases the media stream, the audio stream and the .NET reference.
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
    internal class LocalAudioStream : IAsyncDisposable
    {


        /// <summary>
        /// Set once during initialization from the JS "mediaStreamType" string.
        /// </summary>
        public MediaStreamType MediaStreamType { get; private set; }

        public event EventHandler? AudioSourceChanged;

        public event EventHandler? DisposeStarted;

        // State that must be accessed only from within the critical section (i.e., after
        // acquiring _objLock.)
        private readonly Dictionary<string, IJSObjectReference> _jsLocalAudioStreamCallbacks = [];

        private readonly SemaphoreSlim _objLock = new SemaphoreSlim(1, 1);

        private readonly AcsModule _acsModule;
        private readonly ILogger _logger;

        private readonly DotNetObjectReference<LocalAudioStream> _thisDotNetRef;

        private readonly IJSObjectReference _jsAudioStream;

        // Used to access Audio streams on Audio Device
        private IJSObjectReference? _jsMediaStream;

        // Has this instance been disposed ?
        private bool _disposed;


        private LocalAudioStream(AcsModule acsModule, IJSObjectReference jsAudioStream)
        {
            _logger = Logging.LoggerFactory.CreateLogger<LocalAudioStream>();
            _acsModule = acsModule;
            _jsAudioStream = jsAudioStream;
            _thisDotNetRef = DotNetObjectReference.Create(this);
        }

        public async ValueTask DisposeAsync()
        {
            await DisposeAsyncCore()
                .ConfigureAwait(false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Idempotent through _disposed. DisposeStarted fires before teardown, so subscribers see
        /// the stream while its JS references are still live.
        /// </summary>
        protected virtual async ValueTask DisposeAsyncCore()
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

                await _jsAudioStream
                    .DisposeAsync()
                    .ConfigureAwait(false);

                _thisDotNetRef.Dispose();

                _disposed = true;
            }
        }

        public static async Task<LocalAudioStream> CreateLocalAudioStreamAsync(AcsModule acsModule,
            IJSObjectReference jsLocalAudioStream)

        {
            var stream = new LocalAudioStream(acsModule, jsLocalAudioStream);
            await stream.InitializeAsync();
            return stream;
        }

        /// <summary>
        /// Lazy cache: the first call fetches from JS, and later calls return the same reference
        /// until it is cleared.
        /// </summary>
        public async Task<IJSObjectReference> GetMediaStreamAsync()
        {
            if (_jsMediaStream is null)
            {
                _jsMediaStream = await _acsModule.GetMediaStreamAsync(_jsAudioStream);
            }

            return _jsMediaStream;
        }


        protected async Task InitializeAsync()
        {
            try
            {
                //Prevent simultaneous calls:
                await _objLock.WaitAsync();

                // Discard expression used as a throw when the instance is already disposed; the 0
                // is never used.
                _ = _disposed
                    ? throw DisposedException()
                    : 0;

                // Enum.Parse throws ArgumentException if the string names no MediaStreamType
                // member. That exception leaves CreateLocalAudioStreamAsync, and the finally block
                // still releases the lock.
                MediaStreamType = ConvertStringToMediaStreamType(
                    await _acsModule.GetPropertyAsync<string>(_jsAudioStream, "mediaStreamType"));

                await GetMediaStreamAsync();

                await AddCallbacksAsync(_thisDotNetRef);
            }
            finally
            {
                _objLock.Release();
            }
        }

        [JSInvokable]
        public async Task OnAudioSourceChanged()
        {
            // Dispose media stream - it is stale
            if (_jsMediaStream is not null)
            {
                await _jsMediaStream
                    .DisposeAsync()
                    .ConfigureAwait(false);

                _jsMediaStream = null;
            }

            // Force create of new media stream
            await GetMediaStreamAsync();
            AudioSourceChanged?.Invoke(this, EventArgs.Empty);
        }

        private async Task AddCallbacksAsync(
            DotNetObjectReference<LocalAudioStream> dotNetRef)
        {
            var jsAudioSourceChanged = await _acsModule.AddCallbackAsync(
                _jsAudioStream,
                "audioSourceChanged",
                dotNetRef,
                nameof(OnAudioSourceChanged));

            // Dictionary.Add throws if the key already exists, so this runs once per instance,
            // from InitializeAsync.
            _jsLocalAudioStreamCallbacks.Add("audioSourceChanged", jsAudioSourceChanged);
        }

        /// <summary>
        /// Each registered callback is removed from the JS stream before its handle is disposed.
        /// Clearing the dictionary afterwards makes a repeated call a no-op.
        /// </summary>
        private async Task RemoveCallbacks()
        {
            var callbackNamacallbacks = _jsLocalAudioStreamCallbacks;
            foreach (var (item, jsCallback) in callbackNamacallbacks)
            {
                await _acsModule.RemoveCallbackAsync(_jsAudioStream, item, jsCallback);
                await jsCallback.DisposeAsync();
            }

            _jsLocalAudioStreamCallbacks.Clear();
        }



        /// <summary>
        /// Parsing is case-sensitive: "Audio" matches a member named Audio, but "audio" throws.
        /// </summary>
        private static MediaStreamType ConvertStringToMediaStreamType(string mediaStreamType) => Enum.Parse<MediaStreamType>(mediaStreamType);


        private static InvalidOperationException DisposedException() =>
            new InvalidOperationException("LocalAudioStream has been disposed.");
    }
}
