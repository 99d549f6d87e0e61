/*
 * Contract for a helper that is initialized with a module name, or a name and a path, plus an
 * optional version, then calls JavaScript functions by identifier and is disposed asynchronously.
 */
namespace Selrodex.UnifiedClient.Services.Models.JS;

public interface IJSModuleHelper : IAsyncDisposable
{
    /// <summary>
    /// Static asset path under _content for the Selrodex.UnifiedClient.Services.JS library.
    /// </summary>
    public const string JSServiceModulePath = "./_content/Selrodex.UnifiedClient.Services.JS/js/";

    void Initialize(string fullName, int? version = null);
    void Initialize(string name, string path, int? version = null);

    Task<T> InvokeAsync<T>(string identifier, params object[] args);
    ValueTask InvokeVoidAsync(string identifier, params object[] args);
}
