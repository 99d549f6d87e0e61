using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.PlatformInterfaces;

/// <summary>Gives singletons access to the JavaScript runtime of the page.</summary>
public interface IJSRuntimeProvider
{
    IJSRuntime JSRuntime { get; }
}
