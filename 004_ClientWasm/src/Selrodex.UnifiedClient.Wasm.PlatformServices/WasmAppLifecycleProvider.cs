/*
 * Tracks page visibility through a JavaScript module. The constructor starts importing the module
 * and stores that task in Initialization. The module reports the current visibility and then calls
 * OnVisibilityChanged through a .NET object reference. Each change to IsActive runs the registered
 * activated or deactivated callbacks.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.PlatformInterfaces.Shared;
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.Wasm.PlatformServices;

/// <summary>
/// <see cref="IAppLifecycleProvider"/> over the page's visibility: the app is active while its page is visible.
/// </summary>
public class WasmAppLifecycleProvider : PlatformServiceBase, IAppLifecycleProvider
{
    private readonly IJSRuntime _jsRuntime;
    private readonly DotNetObjectReference<WasmAppLifecycleProvider> _thisDotNetRef;
    private readonly List<Action> _onActivated = [];
    private readonly List<Action> _onDeactivated = [];

    public WasmAppLifecycleProvider(IJSRuntime jsRuntime)
    {
        _jsRuntime = jsRuntime;
        _thisDotNetRef = DotNetObjectReference.Create(this);
        Initialization = InitializeAsync();
    }

    /// <summary>
    /// Starts as true and stays so until the module reports the page's real visibility.
    /// </summary>
    public bool IsActive { get; private set; } = true;

    public void SetOnActivated(Action action) => _onActivated.Add(action);

    public void RemoveOnActivated(Action action) => _onActivated.Remove(action);

    public void SetOnDeactivated(Action action) => _onDeactivated.Add(action);

    public void RemoveOnDeactivated(Action action) => _onDeactivated.Remove(action);

    [JSInvokable]
    public void OnVisibilityChanged(bool visible)
    {
        // Repeated reports of the same state run no callbacks, so callbacks fire only on a change.
        if (visible == IsActive)
        {
            return;
        }

        IsActive = visible;
        // Iterating over a copy lets a callback add or remove callbacks without breaking the loop.
        foreach (var action in (visible ? _onActivated : _onDeactivated).ToList())
        {
            action();
        }
    }

    private async Task InitializeAsync()
    {
        var module = await _jsRuntime.InvokeAsync<IJSObjectReference>("import", "./js/WasmAppLifecycleProvider.js");
        // This first value sets IsActive without running any callbacks.
        IsActive = await module.InvokeAsync<bool>("initialize", _thisDotNetRef, nameof(OnVisibilityChanged));
    }
}
