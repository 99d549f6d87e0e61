/*
 * Reports no custom app settings: SettingsLoaded is always false and SettingsName is empty.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;

namespace Selrodex.UnifiedClient.Wasm.PlatformServices;

public class WasmCustomAppSettingsProvider : ICustomAppSettingsProvider
{
    public bool SettingsLoaded => false;

    public string SettingsName => string.Empty;
    public WasmCustomAppSettingsProvider()
    {
    }
}
