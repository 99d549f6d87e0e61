/*
 * Opens a maps search for a location in a new browser tab, calling window.open through the JS
 * runtime provider.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Resources;
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.Wasm.PlatformServices
{
    public class WasmMapsProvider : IMapsProvider
    {
        private readonly IJSRuntimeProvider jsRuntimeProvider;

        public WasmMapsProvider(IJSRuntimeProvider jsRuntimeProvider)
        {
            this.jsRuntimeProvider = jsRuntimeProvider;
        }

        public async Task OpenMapAsync(string location)
        {
            // A null location falls back to the localized Strings.Unknown text as the search
            // query.
            var mapsUrl = "https://www.google.com/maps?q=" + (location ?? Strings.Unknown);

            await jsRuntimeProvider.JSRuntime.InvokeVoidAsync("open", mapsUrl, "_blank");
        }
    }
}
