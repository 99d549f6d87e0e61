/*
 * Copies text to the clipboard by calling the browser's navigator.clipboard.writeText through JS
 * interop, awaiting that call's completion.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.Wasm.PlatformServices;
public class WasmClipboard : IClipboardService
{
    private readonly IJSRuntime _jsRuntime;

        public WasmClipboard(IJSRuntime jsRuntime)
        {
            _jsRuntime = jsRuntime;
        }

        public async Task SetTextAsync(string text)
        {
           await _jsRuntime.InvokeVoidAsync("navigator.clipboard.writeText", text);
        }
}
