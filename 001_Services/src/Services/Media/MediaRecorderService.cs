/*
 * Creates MediaRecorder instances that all share one JavaScript module helper, which is configured
 * once in the constructor and released when the service is disposed; repeated disposal does
 * nothing.
 */
using Selrodex.UnifiedClient.Services.Models.JS;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.Services.MediaRecorder;

internal class MediaRecorderService : IMediaRecorderService
{
    private readonly IJSModuleHelper _jsMediaRecorderService;
    private readonly ILoggerFactory _loggerFactory;
    private bool _disposed;

    public MediaRecorderService(IJSModuleHelper jsModuleHelper, ILoggerFactory loggerFactory)
    {
        _jsMediaRecorderService = jsModuleHelper;
        // Configures the shared helper with this type's name and the module's content path before
        // any recorder is created with it.
        _jsMediaRecorderService.Initialize(GetType().Name, "./_content/Selrodex.UnifiedClient.Services.JS/js/", 2);
        _loggerFactory = loggerFactory;
    }

    public async ValueTask DisposeAsync()
    {
        await DisposeAsyncCore().ConfigureAwait(false);
        GC.SuppressFinalize(this);
    }

    protected virtual async ValueTask DisposeAsyncCore()
    {
        if (_disposed)
        {
            return;
        }

        await _jsMediaRecorderService.DisposeAsync();

        _disposed = true;
    }

    /// <summary>
    /// Yields null when the JavaScript recorder could not be created.
    /// </summary>
    public async Task<IMediaRecorder?> CreateMediaRecorderAsync(IJSObjectReference jsMediaStream)
    {
        return await MediaRecorder.CreateMediaRecorderAsync(_jsMediaRecorderService, jsMediaStream, _loggerFactory);
    }
}
