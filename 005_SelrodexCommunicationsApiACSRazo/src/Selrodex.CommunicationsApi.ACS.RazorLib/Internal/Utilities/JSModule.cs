/*
 * Base for wrappers around one JavaScript module: the module is imported through the runtime's
 * "import" call on first use, and each invoke call awaits that import before calling the named
 * export.
 */
using System;
using System.Threading.Tasks;
using Microsoft.JSInterop;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Utilities;

internal abstract class JSModule
{
    public const string ImportIdentifier = "import";

    /// <summary>
    /// Lazy caches the import task itself, so the import starts once and a failed import leaves
    /// later calls awaiting the same faulted task.
    /// </summary>
    private readonly Lazy<Task<IJSObjectReference>> _moduleTask;

    protected JSModule(IJSRuntime jsRuntime, string modulePath)
    {
        _moduleTask = new(() => jsRuntime.InvokeAsync<IJSObjectReference>(
            ImportIdentifier, modulePath).AsTask());
    }

    public async Task<T> InvokeAsync<T>(string identifier, params object[] args)
    {
        return await (await _moduleTask.Value)
            .InvokeAsync<T>(identifier, args);
    }

    public async ValueTask InvokeVoidAsync(string identifier, params object[] args)
    {
        await (await _moduleTask.Value)
            .InvokeVoidAsync(identifier, args);
    }
}
