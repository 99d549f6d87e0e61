using Selrodex.UnifiedClient.PlatformInterfaces;
using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.Wasm.PlatformServices;

/// <summary>
/// <see cref="IAuthRoutesProvider"/> for the web app: the identity providers return to the app's authentication page.
/// </summary>
public class WasmAuthRoutesProvider : IAuthRoutesProvider
{
    private readonly NavigationManager _navigationManager;

    public WasmAuthRoutesProvider(NavigationManager navigationManager)
    {
        _navigationManager = navigationManager;
    }

    public string RedirectUri => _navigationManager.BaseUri + "authentication/login-callback";

    public string PostLogoutRedirectUri => _navigationManager.BaseUri + "authentication/logout-callback";
}
