/*
 * Opens a URL in a new browsing context by calling the browser's window.open with the '_blank'
 * target through JS interop.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.Wasm.PlatformServices
{
    public class WasmBrowser : IBrowser
    {
        private readonly IJSRuntime _jsRuntime;

        public WasmBrowser(IJSRuntime jsRuntime)
        {
            _jsRuntime = jsRuntime;
        }

        public async Task OpenAsync(string url)
        {
            await _jsRuntime.InvokeVoidAsync("open", url, "_blank");
        }
    }
}
