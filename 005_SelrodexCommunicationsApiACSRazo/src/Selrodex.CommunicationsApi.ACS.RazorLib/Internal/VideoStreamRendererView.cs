/*
 * Holds at most one JavaScript renderer view and attaches it to or detaches it from page elements.
 * SetJsVideoStreamRendererViewAsync replaces the current view, disposing the old one, reads back
 * its mirroring and scaling mode, and raises RendererUpdated. The container and scaling methods
 * then act on whichever view is held. These methods take _objLock, do nothing once disposed, and
 * log JSException instead of throwing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal;

internal class VideoStreamRendererView : IVideoStreamRendererView
{
    private readonly ILogger _logger;
    private readonly AcsModule _acsModule;

    private IJSObjectReference? _jsVideoStreamRendererView;

    private bool _disposed;

    private readonly SemaphoreSlim _objLock = new(1, 1);

    public bool IsMirrored { get; private set; }
    public bool IsRendering { get; private set; }
    /// <summary>
    /// Fit until a view is set or UpdateScalingModeAsync runs; afterwards it reflects what the JS
    /// view reports.
    /// </summary>
    public ScalingMode ScalingMode { get; private set; } = ScalingMode.Fit;

    public event EventHandler<VideoStreamRendererViewRendererUpdatedEventArgs>? RendererUpdated;

    public VideoStreamRendererView(AcsModule acsModule)
    {
        _logger = Logging.LoggerFactory.CreateLogger<VideoStreamRendererView>();
        _acsModule = acsModule;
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
            await CleanupJsVideoStreamRendererViewAsync();
            _disposed = true;
        }
    }

    /// <summary>
    /// Passing null just removes the current view: it returns true and raises RendererUpdated with
    /// false. Returns false only when disposed, and then raises no event. A JSException while
    /// reading back properties is logged, yet the result is still true because the view was already
    /// stored.
    /// </summary>
    public async Task<bool> SetJsVideoStreamRendererViewAsync(IJSObjectReference jsVideoStreamRendererView)
    {
        var successful = false;
        var isRendering = false;
        try
        {
            await _objLock.WaitAsync();

            if (_disposed)
            {
                _logger.LogWarning($"{nameof(SetJsVideoStreamRendererViewAsync)}() Object Disposed");
                return false;
            }

            await CleanupJsVideoStreamRendererViewAsync();

            _jsVideoStreamRendererView = jsVideoStreamRendererView;
            successful = true;
            isRendering = _jsVideoStreamRendererView is not null;

            if (_jsVideoStreamRendererView is not null)
            {
                IsMirrored = await _acsModule.GetPropertyAsync<bool>(
                    _jsVideoStreamRendererView, "isMirrored");
                ScalingMode = ConvertStringToScalingMode(await _acsModule.GetPropertyAsync<string>(
                    _jsVideoStreamRendererView, "scalingMode"));
            }
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, $"Exception in {nameof(SetJsVideoStreamRendererViewAsync)}");
        }
        finally
        {
            _objLock.Release();
        }

        // Set and raised after the lock is released, so handlers do not run while _objLock is
        // held.
        IsRendering = isRendering;
        RendererUpdated?.Invoke(
            this,
            new(isRendering));

        return successful;
    }

    /// <summary>
    /// By default clears the container's existing children first, so the view replaces whatever was
    /// there; pass false to append it alongside them. Does nothing if no view is held.
    /// </summary>
    public async Task AddToVideoContainerAsync(
        ElementReference videoContainer,
        bool removeSubElements = true)
    {
        try
        {
            await _objLock.WaitAsync();

            if (_disposed)
            {
                _logger.LogWarning($"{nameof(AddToVideoContainerAsync)}() Object Disposed");
                return;
            }

            if (_jsVideoStreamRendererView != null)
            {
                if (removeSubElements)
                {
                    await _acsModule.RemoveChildrenFromElementAsync(
                        videoContainer);
                }

                await _acsModule.InvokeVoidAsync(
                    "addViewToVideoContainer",
                    videoContainer,
                    _jsVideoStreamRendererView);
            }
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, $"Exception in {nameof(AddToVideoContainerAsync)}");
        }
        finally
        {
            _objLock.Release();
        }
    }

    public async Task RemoveFromVideoContainerAsync(
        ElementReference videoContainer)
    {
        try
        {
            await _objLock.WaitAsync();

            if (_disposed)
            {
                _logger.LogWarning($"{nameof(RemoveFromVideoContainerAsync)}() Object Disposed");
                return;
            }

            if (_jsVideoStreamRendererView != null)
            {
                await _acsModule.InvokeVoidAsync(
                    "removeViewFromVideoContainer",
                    videoContainer,
                    _jsVideoStreamRendererView);
            }
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, $"Exception in {nameof(RemoveFromVideoContainerAsync)}");
        }
        finally
        {
            _objLock.Release();
        }
    }

    public async Task UpdateScalingModeAsync(ScalingMode scalingMode)
    {
        try
        {
            await _objLock.WaitAsync();

            if (_disposed)
            {
                _logger.LogWarning($"{nameof(UpdateScalingModeAsync)}() Object Disposed");
                return;
            }

            // Without a view the mode is only stored; a view set later overwrites ScalingMode with
            // its own reported value.
            if (_jsVideoStreamRendererView is null)
            {
                ScalingMode = scalingMode;
                return;
            }

            await _jsVideoStreamRendererView.InvokeVoidAsync(
                "updateScalingMode",
                scalingMode.ToString());

            // Reads the mode back from JS instead of keeping the requested value, so ScalingMode
            // matches what the view reports.
            ScalingMode = ConvertStringToScalingMode(await _acsModule.GetPropertyAsync<string>(
                _jsVideoStreamRendererView, "scalingMode"));
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, $"Exception in {nameof(UpdateScalingModeAsync)}");
        }
        finally
        {
            _objLock.Release();
        }
    }

    /// <summary>
    /// Called under _objLock by the setter and without it by DisposeAsyncCore; clears IsRendering
    /// without raising RendererUpdated.
    /// </summary>
    private async Task CleanupJsVideoStreamRendererViewAsync()
    {
        IsRendering = false;

        if (_jsVideoStreamRendererView is not null)
        {
            await _jsVideoStreamRendererView.DisposeAsync().ConfigureAwait(false);
            _jsVideoStreamRendererView = null;
        }
    }

    /// <summary>
    /// Case-insensitive parse, so "fit" and "Fit" give the same mode; any string that does not
    /// parse, including null, gives Stretch.
    /// </summary>
    private static ScalingMode ConvertStringToScalingMode(string scalingMode)
    {
        return Enum.TryParse<ScalingMode>(scalingMode, true,
            out var scalingModeEnum) ?
            scalingModeEnum : ScalingMode.Stretch;
    }
}
