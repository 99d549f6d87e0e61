/*
 * Wraps a JS video stream and manages one renderer made from it, a default view, and any number of
 * extra views, all guarded by a single semaphore. A subclass calls InitializeAsync to read the
 * stream type, then InitializeAcsRenderersAndViewsAsync. That starts a background task which drops
 * any old renderer, creates a new one in JS, attaches a JS view to the default view, and
 * re-attaches one to every view already handed out. CreateViewAsync returns its view at once and
 * fills it on a background task, so a returned view may still be empty. Cleanup and disposal
 * cancel pending background work before taking the lock, then detach every view and dispose the
 * renderer.
 */
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal
{
    internal abstract class AbstractVideoStream : IVideoStream, IAsyncDisposable
    {
        protected readonly AcsModule acsModule;
        private readonly ILogger _logger = Static.Logging.LoggerFactory.CreateLogger<AbstractVideoStream>();
        private readonly VideoStreamRendererView _defaultView;
        private readonly bool _previewStream;
        /// <summary>
        /// Views handed out by CreateViewAsync; kept so re-initialization can give each a new JS
        /// view and disposal can dispose them.
        /// </summary>
        private readonly List<VideoStreamRendererView> _createdViews = new();
        /// <summary>
        /// Guards _renderer, _createdViews and _disposed. It is not reentrant, so the private
        /// Internal helpers run while it is already held and
        /// CleanupAcsRenderersAndViewsAsyncInternal never waits on it.
        /// </summary>
        private readonly SemaphoreSlim _objLock = new(1, 1);

        /// <summary>
        /// Each source is cancelled outside the lock by cleanup and disposal, so running background
        /// work can stop early; a cancelled one is replaced rather than reused.
        /// </summary>
        private CancellationTokenSource _initializationCancellationTokenSource, _createViewCancellationTokenSource;
        /// <summary>
        /// Assigned only after a whole initialization succeeds, and null otherwise, which is why
        /// CreateViewAsyncInternal checks it.
        /// </summary>
        private VideoStreamRenderer _renderer;
        private bool _disposed;

        public IVideoStreamRendererView DefaultView => _defaultView;

        public MediaStreamType MediaStreamType { get; protected set; }

        public IJSObjectReference JSVideoStream { get; }

        protected AbstractVideoStream(AcsModule acsModule, IJSObjectReference jsVideoStream, bool previewStream = false)
        {
            this.acsModule = acsModule;
            JSVideoStream = jsVideoStream;
            _previewStream = previewStream;
            _defaultView = new VideoStreamRendererView(acsModule);
        }

        public async ValueTask DisposeAsync()
        {
            await DisposeAsyncCore().ConfigureAwait(false);

            GC.SuppressFinalize(this);
        }

        protected virtual async ValueTask DisposeAsyncCore()
        {
            if (!_disposed)
            {
                // Cancelling before waiting lets background tasks that hold the lock, such as a
                // view creation that waits on its token, finish and release it.
                _initializationCancellationTokenSource?.Cancel();
                _createViewCancellationTokenSource?.Cancel();

                await _objLock.WaitAsync().ConfigureAwait(false);
                try
                {
                    // Checked again because another dispose call may have finished while this one
                    // waited.
                    if (_disposed)
                    {
                        return;
                    }

                    // Detaches all views and disposes the renderer before the view wrappers
                    // themselves are disposed.
                    await CleanupAcsRenderersAndViewsAsyncInternal();
                    await _defaultView.DisposeAsync().ConfigureAwait(false);
                    foreach (var view in _createdViews)
                    {
                        await view.DisposeAsync().ConfigureAwait(false);
                    }
                    _createdViews.Clear();

                    await JSVideoStream.DisposeAsync().ConfigureAwait(false);

                    // Set only after every step succeeds; if one throws, the lock is still
                    // released and a later call tries again.
                    _disposed = true;
                }
                finally
                {
                    _objLock.Release();
                }
            }
        }

        public async Task<IVideoStreamRendererView> CreateViewAsync(CreateViewOptions createViewOptions = null)
        {
            VideoStreamRendererView view = null;
            try
            {
                await _objLock.WaitAsync();
                if (_disposed)
                {
                    throw DisposedException();
                }

                // A source cancelled by cleanup is replaced, so views requested after a cleanup
                // are not born cancelled.
                if (_createViewCancellationTokenSource == null || _createViewCancellationTokenSource.IsCancellationRequested)
                {
                    _createViewCancellationTokenSource?.Dispose();
                    _createViewCancellationTokenSource = new CancellationTokenSource();
                }
                // Captured locally so the background task keeps this token even if the field is
                // later replaced.
                CancellationTokenSource cancellationTokenSource = _createViewCancellationTokenSource;

                createViewOptions ??= new CreateViewOptions();
                // If no renderer exists yet, this view stays empty until the next initialization
                // restores it in its loop over _createdViews.
                view = new VideoStreamRendererView(acsModule);
                // Run this as a separate task (not awaiting) because it won't return until _createViewCancellationTokenSource is cancelled
                _ = Task.Run(async () =>
                {
                    await CreateViewAsyncInternal(view, createViewOptions, cancellationTokenSource.Token);
                });
                // The background task waits on _objLock, which is held here until the finally
                // block, so the view is always in the list before CreateViewAsyncInternal runs.
                _createdViews.Add(view);
            }
            finally
            {
                _objLock.Release();
            }

            return view;
        }

        protected async Task InitializeAsync()
        {
            try
            {
                await _objLock.WaitAsync();
                if (_disposed)
                {
                    throw DisposedException();
                }

                // Reads the JS "mediaStreamType" string and maps it by enum member name.
                MediaStreamType = ConvertStringToMediaStreamType(await acsModule.GetPropertyAsync<string>(JSVideoStream, "mediaStreamType"));
            }
            finally
            {
                _objLock.Release();
            }
        }

        protected async Task InitializeAcsRenderersAndViewsAsync(CreateViewOptions defaultViewOptions = null)
        {
            // Cancels any earlier run before taking the lock, so that run stops at its next
            // cancellation check instead of finishing stale work.
            _initializationCancellationTokenSource?.Cancel();
            try
            {
                await _objLock.WaitAsync();
                if (_disposed)
                {
                    throw DisposedException();
                }

                CancellationTokenSource cancellationTokenSource = new();
                _initializationCancellationTokenSource?.Dispose();
                _initializationCancellationTokenSource = cancellationTokenSource;

                // Run this as a separate task (not awaiting) to speed this initialization up
                _ = Task.Run(async () =>
                {
                    // The caller's await ends once this task is scheduled; the result is reported
                    // only through OnInitializationSucceeded or OnInitializationFailed.
                    await InitializeAcsRenderersAndViewsAsyncInternal(cancellationTokenSource.Token, defaultViewOptions);
                });
            }
            finally
            {
                _objLock.Release();
            }
        }

        protected async Task CleanupAcsRenderersAndViewsAsync()
        {
            _initializationCancellationTokenSource?.Cancel();
            _createViewCancellationTokenSource?.Cancel();

            try
            {
                await _objLock.WaitAsync();
                // Only JSException is caught and logged; any other exception propagates after the
                // lock is released.
                await CleanupAcsRenderersAndViewsAsyncInternal();
            }
            catch (JSException ex)
            {
                _logger.LogError(ex, "Exception in CleanupAcsRenderersAndViewsAsync");
            }
            finally
            {
                _objLock.Release();
            }
        }

        /// <summary>
        /// Called from the background initialization task: Succeeded while _objLock is still held,
        /// Failed after it is released.
        /// </summary>
        protected virtual void OnInitializationSucceeded() { }

        protected virtual void OnInitializationFailed() { }

        #region private

        private async Task CreateViewAsyncInternal(VideoStreamRendererView view, CreateViewOptions createViewOptions, CancellationToken cancelToken)
        {
            try
            {
                await _objLock.WaitAsync();
                if (_disposed)
                {
                    throw DisposedException();
                }

                // Renderer might've been cleaned up while waiting for _objLock
                if (_renderer != null)
                {
                    IJSObjectReference jsVideoStreamRendererView = await _renderer.CreateViewAsync(cancelToken, createViewOptions);
                    // A JS view the wrapper does not accept is disposed here so it is not left
                    // alive in JS; a null result is skipped.
                    if (!await view.SetJsVideoStreamRendererViewAsync(jsVideoStreamRendererView) &&
                        jsVideoStreamRendererView != null)
                    {
                        await jsVideoStreamRendererView.DisposeAsync().ConfigureAwait(false);
                    }
                }
            }
            catch (JSException ex)
            {
                _logger.LogError(ex, "Exception in CreateViewAsyncInternal");
            }
            finally
            {
                _objLock.Release();
            }
        }

        /// <summary>
        /// Runs on a background task. It holds the new renderer in a local until every view is
        /// attached, so any early exit leaves it to the finally block.
        /// </summary>
        private async Task InitializeAcsRenderersAndViewsAsyncInternal(CancellationToken cancelToken, CreateViewOptions defaultViewOptions = null)
        {
            VideoStreamRenderer renderer = null;
            try
            {
                await _objLock.WaitAsync();
                if (_disposed)
                {
                    throw DisposedException();
                }

                // Replaces, rather than adds to, any earlier renderer and its views.
                await CleanupAcsRenderersAndViewsAsyncInternal();
                if (cancelToken.IsCancellationRequested) { return; }

                // Create a local VideoStreamRenderer
                IJSObjectReference jsLocalVideoStreamRenderer = await acsModule.InvokeAsync<IJSObjectReference>(
                    "createVideoStreamRenderer", JSVideoStream);
                renderer = new VideoStreamRenderer(jsLocalVideoStreamRenderer, acsModule, _previewStream);
                if (cancelToken.IsCancellationRequested) { return; }

                // Create the default view - this MUST be created before default first frame render view is created, otherwise there will
                //  be an error with backend when the call is rendered
                defaultViewOptions ??= new CreateViewOptions()
                {
                    IsMirrored = _defaultView.IsMirrored,
                    ScalingMode = _defaultView.ScalingMode
                };
                IJSObjectReference jsVideoStreamRendererView = await renderer.CreateViewAsync(cancelToken, defaultViewOptions);
                // A null default view ends the run; the renderer still in the local is then
                // disposed in finally and counted as a failure.
                if (jsVideoStreamRendererView == null) { return; }
                if (!await _defaultView.SetJsVideoStreamRendererViewAsync(jsVideoStreamRendererView) &&
                    jsVideoStreamRendererView != null)
                {
                    await jsVideoStreamRendererView.DisposeAsync().ConfigureAwait(false);
                }
                if (cancelToken.IsCancellationRequested) { return; }

                // Restore child view renderer views, if any, that were created
                foreach (var view in _createdViews)
                {
                    // Reuses each view's current mirroring and scaling, so restored views look as
                    // they did before.
                    var createViewOptions = new CreateViewOptions()
                    {
                        IsMirrored = view.IsMirrored,
                        ScalingMode = view.ScalingMode
                    };
                    jsVideoStreamRendererView = await renderer.CreateViewAsync(cancelToken, createViewOptions);
                    if (!await view.SetJsVideoStreamRendererViewAsync(jsVideoStreamRendererView) &&
                        jsVideoStreamRendererView != null)
                    {
                        await jsVideoStreamRendererView.DisposeAsync().ConfigureAwait(false);
                    }
                    if (cancelToken.IsCancellationRequested) { return; }
                }

                if (_disposed)
                {
                    throw DisposedException();
                }

                // Ownership moves to the field; clearing the local stops the finally block from
                // disposing it.
                _renderer = renderer;
                renderer = null;
                OnInitializationSucceeded();
            }
            catch (JSException ex)
            {
                _logger.LogError(ex, "Exception in InitializeAcsRenderersAndViewsAsyncInternal");
                // Detaches all views and drops the previous renderer; the new renderer left in the
                // local is disposed below.
                await CleanupAcsRenderersAndViewsAsyncInternal();
            }
            finally
            {
                _objLock.Release();
                // Non-null means the run ended after the renderer was made but before 275, through
                // cancellation, a null default view or an exception. A cancel seen before creation
                // reports nothing.
                if (renderer != null)
                {
                    await renderer.DisposeAsync().ConfigureAwait(false);
                    OnInitializationFailed();
                }
            }
        }

        private async Task CleanupAcsRenderersAndViewsAsyncInternal()
        {
            // Passing null detaches each wrapper from its JS view but keeps it in _createdViews,
            // so a later initialization can fill it. The caller must hold _objLock.
            await _defaultView.SetJsVideoStreamRendererViewAsync(null);
            foreach (var view in _createdViews)
            {
                await view.SetJsVideoStreamRendererViewAsync(null);
            }
            if (_renderer != null)
            {
                await _renderer.DisposeAsync().ConfigureAwait(false);
                _renderer = null;
            }
        }

        private static MediaStreamType ConvertStringToMediaStreamType(string mediaStreamType)
        {
            // Enum.Parse matches member names case-sensitively and throws ArgumentException for a
            // string that matches none.
            return Enum.Parse<MediaStreamType>(mediaStreamType);
        }

        private static InvalidOperationException DisposedException()
        {
            return new InvalidOperationException($"{nameof(AbstractVideoStream)} has been disposed.");
        }

        #endregion
    }
}
