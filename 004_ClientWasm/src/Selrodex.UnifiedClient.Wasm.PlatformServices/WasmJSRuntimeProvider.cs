using Selrodex.UnifiedClient.PlatformInterfaces;
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.Wasm.PlatformServices;

/// <summary>
/// <see cref="IJSRuntimeProvider"/> for WebAssembly, where the page has one JavaScript runtime for the app's lifetime.
/// </summary>
public class WasmJSRuntimeProvider : IJSRuntimeProvider
{
    public WasmJSRuntimeProvider(IJSRuntime jsRuntime)
    {
        JSRuntime = jsRuntime;
    }

    public IJSRuntime JSRuntime { get; }
}
