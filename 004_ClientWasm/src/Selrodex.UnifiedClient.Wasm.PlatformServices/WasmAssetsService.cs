/*
 * Turns asset paths into absolute URLs based on the app's base address and opens them in a new
 * browser window or tab.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.Wasm.PlatformServices;

/// <summary>
/// <see cref="IAssetsService"/> for the web app: assets are static files served beside the app.
/// </summary>
public class WasmAssetsService : IAssetsService
{
    private readonly NavigationManager _navigationManager;
    private readonly IJSRuntime _jsRuntime;

    public WasmAssetsService(NavigationManager navigationManager, IJSRuntime jsRuntime)
    {
        _navigationManager = navigationManager;
        _jsRuntime = jsRuntime;
    }

    /// <summary>
    /// A relative path resolves against the base URI; no request is made, so the result is ready at
    /// once.
    /// </summary>
    public Task<string> GetFileUrlAsync(string path) => Task.FromResult(_navigationManager.ToAbsoluteUri(path).ToString());

    public async Task OpenFileAsync(string path)
    {
        await _jsRuntime.InvokeVoidAsync("open", await GetFileUrlAsync(path), "_blank");
    }
}
