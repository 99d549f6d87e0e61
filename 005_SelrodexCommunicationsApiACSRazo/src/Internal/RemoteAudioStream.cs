/*
 * Holds a JavaScript remote audio stream and the media stream obtained from it. Instances come
 * only from the static factory, which runs InitializeAsync to fetch and cache the media stream
 * before returning. Disposal raises DisposeStarted first and then releases the cached media stream
 * reference and the audio stream reference.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Extensions.Logging;
    using Microsoft.JSInterop;
    using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;

    internal class RemoteAudioStream : IAsyncDisposable
    {
        /// <summary>
        /// Single-slot lock; only InitializeAsync takes it, so GetMediaStreamAsync and disposal run
        /// without it.
        /// </summary>
        private readonly SemaphoreSlim _objLock = new(1, 1);

        private readonly ILogger _logger;
        private readonly AcsModule _acsModule;
        private readonly IJSObjectReference _jsAudioStream;
        private IJSObjectReference? _jsMediaStream;
        private bool _disposed;

        public event EventHandler? DisposeStarted;

        private RemoteAudioStream(AcsModule acsModule, IJSObjectReference jsAudioStream)
        {
            _logger = Logging.LoggerFactory.CreateLogger<RemoteAudioStream>();

            _acsModule = acsModule;
            _jsAudioStream = jsAudioStream;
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
            if (!_disposed)
            {
                // Handlers run before any reference is released, so they still see a usable
                // stream.
                DisposeStarted?.Invoke(this, EventArgs.Empty);

                if (_jsMediaStream != null)
                {
                    await _jsMediaStream.DisposeAsync().ConfigureAwait(false);
                }

                await _jsAudioStream.DisposeAsync().ConfigureAwait(false);
                _disposed = true;
            }
        }

        /// <summary>
        /// Because the constructor is private, every instance returned here has already tried to
        /// fetch its media stream.
        /// </summary>
        public static async Task<RemoteAudioStream> CreateRemoteAudioStreamAsync(AcsModule acsModule, IJSObjectReference jsRemoteAudioStream)
        {
            var remoteAudioStream = new RemoteAudioStream(acsModule, jsRemoteAudioStream);
            await remoteAudioStream.InitializeAsync();
            return remoteAudioStream;
        }

        public async Task<IJSObjectReference?> GetMediaStreamAsync()
        {
            // The result is cached: later calls reuse it without a script call, but if the module
            // returned null, the next call asks again.
            _jsMediaStream ??= await _acsModule.GetMediaStreamAsync(_jsAudioStream);
            return _jsMediaStream;
        }

        protected async Task InitializeAsync()
        {
            try
            {
                await _objLock.WaitAsync();

                if (_disposed)
                {
                    // Initializing a disposed instance is an error rather than a silent return.
                    throw DisposedException();
                }

                await GetMediaStreamAsync();
            }
            finally
            {
                _objLock.Release();
            }
        }

        private static InvalidOperationException DisposedException()
        {
            return new InvalidOperationException($"{nameof(RemoteAudioStream)} has been disposed.");
        }
    }
}
