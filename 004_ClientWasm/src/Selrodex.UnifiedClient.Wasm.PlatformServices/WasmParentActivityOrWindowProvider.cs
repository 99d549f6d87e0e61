using Selrodex.UnifiedClient.PlatformInterfaces;

namespace Selrodex.UnifiedClient.Wasm.PlatformServices;

/// <summary>
/// <see cref="IParentActivityOrWindowProvider"/> for the browser: sign-in runs in the page itself, so there is no native parent window.
/// </summary>
public class WasmParentActivityOrWindowProvider : IParentActivityOrWindowProvider
{
    public object? ParentActivityOrWindow => null;
}
