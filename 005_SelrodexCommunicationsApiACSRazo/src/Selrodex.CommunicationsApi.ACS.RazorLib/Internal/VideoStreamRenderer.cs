/*
 * Wraps a JavaScript video stream renderer. CreateViewAsync asks it for a view using the caller's
 * options or defaults, then has the ACS module adjust the view's video element. Disposal calls the
 * renderer's JS dispose and releases the reference, after which view requests return null.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Utilities;
using Microsoft.JSInterop;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal;

internal class VideoStreamRenderer : IAsyncDisposable
{
    private readonly ILogger _logger;
    private readonly IJSObjectReference _jsVideoStreamRenderer;
    private readonly AcsModule _acsModule;
    /// <summary>
    /// Set for preview streams, whose createView call is made without the cancellation token.
    /// </summary>
    private readonly bool _previewStream;

    private bool _disposed;

    private readonly SemaphoreSlim _objLock = new(1, 1);

    public VideoStreamRenderer(
        IJSObjectReference jsVideoStreamRenderer,
        AcsModule acsModule,
        bool previewStream
        )
    {
        _logger = Logging.LoggerFactory.CreateLogger<VideoStreamRenderer>();

        _jsVideoStreamRenderer = jsVideoStreamRenderer;
        _acsModule = acsModule;
        _previewStream = previewStream;
    }

    public async ValueTask DisposeAsync()
    {
        await DisposeAsyncCore().ConfigureAwait(false);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Runs the JS cleanup only on the first call; later calls do nothing.
    /// </summary>
    protected virtual async ValueTask DisposeAsyncCore()
    {
        if (!_disposed)
        {
            _logger.LogTrace(nameof(DisposeAsyncCore));
            await _jsVideoStreamRenderer.InvokeVoidAsync("dispose")
                .ConfigureAwait(false);

            await _jsVideoStreamRenderer.DisposeAsync().ConfigureAwait(false);
            _disposed = true;
        }
    }

    /// <summary>
    /// Returns null when disposed or when createView fails with a JSException or cancellation,
    /// which are logged rather than thrown. If createView succeeds but the follow-up element update
    /// throws, the view is still returned. The lock keeps concurrent requests from overlapping.
    /// </summary>
    public async Task<IJSObjectReference?> CreateViewAsync(
        CancellationToken cancelToken,
        CreateViewOptions? createViewOptions = null)
    {
        IJSObjectReference? jsView = null;
        try
        {
            await _objLock.WaitAsync();

            if (_disposed)
            {
                _logger.LogWarning($"{nameof(CreateViewAsync)}() Object Disposed");
                return null;
            }

            // With no options, the CreateViewOptions defaults are used; ScalingMode is sent as its
            // enum name string.
            createViewOptions ??= new CreateViewOptions();

            if (!_previewStream)
            {
                jsView = await _jsVideoStreamRenderer.InvokeAsync<IJSObjectReference>(
                    "createView",
                    cancelToken,
                    new
                    {
                        isMirrored = createViewOptions.IsMirrored,
                        scalingMode = createViewOptions.ScalingMode.ToString(),
                    });
            }
            else
            {
                // Same request as above but without cancelToken, so a preview view request cannot
                // be cancelled.
                jsView = await _jsVideoStreamRenderer.InvokeAsync<IJSObjectReference>(
                    "createView",
                    new
                    {
                        isMirrored = createViewOptions.IsMirrored,
                        scalingMode = createViewOptions.ScalingMode.ToString(),
                    });
            }
            await _acsModule.InvokeVoidAsync("updateViewVideoElementProperties", jsView);
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, $"Exception in {nameof(CreateViewAsync)}");
        }
        catch (TaskCanceledException ex)
        {
            _logger.LogError(ex, $"Exception in {nameof(CreateViewAsync)}");
        }
        finally
        {
            _objLock.Release();
        }

        return jsView;
    }
}
