/*
 * Loads one JavaScript module on demand and forwards calls to its exported functions. Initialize
 * builds the module file name and stores a lazy task that runs the runtime's "import" call. The
 * first InvokeAsync or InvokeVoidAsync starts that import, and later calls reuse the same module
 * reference. Initialize must run before any invoke. DisposeAsync releases the module only if an
 * import was started.
 */
using CommunityToolkit.Diagnostics;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.Services.Models.JS;

public class JSModuleHelper : IJSModuleHelper, IAsyncDisposable
{
    public JSModuleHelper(IJSRuntimeProvider jSRuntimeProvider)
    {
        _jSRuntimeProvider = jSRuntimeProvider;
    }

    private const string JSExtension = ".js";
    private const string JSImportIdentifier = "import";

    private readonly IJSRuntimeProvider _jSRuntimeProvider;
    private Lazy<Task<IJSObjectReference>> moduleTask = new();

    /// <summary>
    /// Example: name "chart", path "js", version 3 gives "js/chart.js?v=3" where Path.Combine uses
    /// '/'.
    /// </summary>
    public void Initialize(string name, string path, int? version = null)
    {
        Guard.IsNotNullOrWhiteSpace(name);
        Guard.IsNotNullOrWhiteSpace(path);
        Initialize(Path.Combine(path, name), version);
    }

    /// <summary>
    /// The ".js" suffix is added only when it is missing, and the version goes after it as a query
    /// string.
    /// </summary>
    public void Initialize(string fullName, int? version = null)
    {
        Guard.IsNotNullOrWhiteSpace(fullName);

        string filename = WithJSExtention(fullName);

        if (version is not null)
            filename = AppendVersion(filename, version.Value);

        // Nothing is loaded here. Lazy's default thread-safety mode ensures concurrent first calls
        // share a single import task. Calling Initialize again replaces the stored task.
        moduleTask = new(() =>
            _jSRuntimeProvider.JSRuntime.InvokeAsync<IJSObjectReference>(JSImportIdentifier, filename).AsTask()
        );
    }

    public async Task<T> InvokeAsync<T>(string identifier, params object[] args)
    {
        Guard.IsNotNullOrWhiteSpace(identifier);

        IJSObjectReference _module = await moduleTask.Value;

        return await _module.InvokeAsync<T>(identifier, args);
    }

    public async ValueTask InvokeVoidAsync(string identifier, params object[] args)
    {
        Guard.IsNotNullOrWhiteSpace(identifier);

        IJSObjectReference _module = await moduleTask.Value;

        await _module.InvokeVoidAsync(identifier, args);
    }

    public async ValueTask DisposeAsync()
    {
        // Skips disposal when no invoke ever ran, so a module is never imported just to be
        // disposed.
        if (moduleTask.IsValueCreated)
        {
            IJSObjectReference _module = await moduleTask.Value;
            await _module.DisposeAsync();
        }

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Example: "site.js" with version 7 gives "site.js?v=7".
    /// </summary>
    public static string AppendVersion(string filename, int version)
    {
        return $"{filename}?v={version}";
    }

    /// <summary>
    /// The suffix check is case-sensitive, so "app.JS" becomes "app.JS.js".
    /// </summary>
    private static string WithJSExtention(string str)
    {
        return str.EndsWith(JSExtension) ? str : $"{str}{JSExtension}";
    }
}
