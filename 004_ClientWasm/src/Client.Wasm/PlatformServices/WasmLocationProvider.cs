/*
 * Gets the current position from the LocationService JavaScript module. The constructor registers
 * that module with the helper before any call.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services.Models.JS;

namespace Selrodex.UnifiedClient.Wasm.PlatformServices
{
    public class WasmLocationProvider : ILocationProvider
    {
        const string JSGetLocationFunction = "getLocation";
        private readonly IJSModuleHelper _jsgeoLocation;

        public WasmLocationProvider(IJSModuleHelper jsgeoLocation)
        {
            _jsgeoLocation = jsgeoLocation;
            _jsgeoLocation.Initialize("LocationService", "./_content/Selrodex.UnifiedClient.Services.JS/js/");
        }

        public async Task<GeoCoordinate> GetCurrentLocationAsync()
        {
            // The module's getLocation result is deserialized into GeoCoordinate; JS errors are
            // not caught and reach the caller.
            return await _jsgeoLocation.InvokeAsync<GeoCoordinate>(JSGetLocationFunction);
        }
    }
}
