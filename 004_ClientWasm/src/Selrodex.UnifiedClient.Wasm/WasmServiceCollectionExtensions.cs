using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using MudBlazor.Services;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.PlatformInterfaces.Interfaces.Auth;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Auth;
using Selrodex.UnifiedClient.Wasm.PlatformServices;

namespace Selrodex.UnifiedClient.Wasm;

/// <summary>
/// Registrations of the web app: named API clients, the browser's platform services and what the Services leave to the start.
/// </summary>
public static class WasmServiceCollectionExtensions
{
    public static IServiceCollection AddWasmPlatformServices(this IServiceCollection services, IConfiguration configuration, string baseAddress)
    {
        services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(baseAddress) });
        services.AddTransient<AntiforgeryHandler>();
        foreach (var api in configuration.GetChildren().Where(c => c.Key.EndsWith("_API") || c.Key == WasmAuthProvider.ServiceName))
        {
            var apiBaseAddress = new Uri(new Uri(baseAddress), api.Value);
            services.AddHttpClient(api.Key, client => client.BaseAddress = apiBaseAddress)
                .AddHttpMessageHandler<AntiforgeryHandler>();
        }

        services.AddSingleton<IJSRuntimeProvider, WasmJSRuntimeProvider>();
        services.AddSingleton<IUnsecureLocalStorageProvider, WasmUnsecureLocalStorageProvider>();
        services.AddSingleton<IStateManager, WasmStateManager>();
        services.AddSingleton<IAppLifecycleProvider, WasmAppLifecycleProvider>();
        services.AddSingleton<IAuthRoutesProvider, WasmAuthRoutesProvider>();
        services.AddSingleton<IExternalLoginProvider, WasmExternalLoginProvider>();
        services.AddSingleton<IParentActivityOrWindowProvider, WasmParentActivityOrWindowProvider>();
        services.AddSingleton<IAssetsService, WasmAssetsService>();
        services.AddSingleton<IAuthProvider, WasmAuthProvider>();
        services.AddSingleton<IAudioService, WasmAudioService>();
        services.AddSingleton<IBranchIOProvider, WasmBranchIOProvider>();
        services.AddSingleton<IBrowser, WasmBrowser>();
        services.AddSingleton<IdentityModel.OidcClient.Browser.IBrowser, WasmOidcBrowser>();
        services.AddSingleton<IClipboardService, WasmClipboard>();
        services.AddSingleton<IConnectivityService, WasmConnectivityService>();
        services.AddSingleton<ICustomAppSettingsProvider, WasmCustomAppSettingsProvider>();
        services.AddSingleton<IHubConnectionProvider, WasmHubConnectionProvider>();
        services.AddSingleton<ILocationProvider, WasmLocationProvider>();
        services.AddSingleton<IMapsProvider, WasmMapsProvider>();
        services.AddSingleton<IMeasurementService, WasmMeasurementService>();
        services.AddSingleton<IPermissionsService, WasmPermissionsService>();
        services.AddSingleton<IPushNotificationService, WasmPushNotificationService>();
        services.AddSingleton<IScreenCaptureProvider, WasmScreenCaptureProvider>();
        services.TryAddSingleton<IClientCredentialTokenProvider, ClientCredentialTokenProvider>();

        services.AddMudServices();
        return services;
    }
}
