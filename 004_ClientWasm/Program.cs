using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.DependencyInjection.Extensions;
using MudBlazor.Services;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.PlatformInterfaces.Interfaces.Auth;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Auth;
using Selrodex.UnifiedClient.Wasm;
using Selrodex.UnifiedClient.Wasm.PlatformServices;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");
// Services are checked when first resolved, not when the container is built (some handlers are registered by type but made by factories).
builder.ConfigureContainer(new DefaultServiceProviderFactory(new ServiceProviderOptions { ValidateScopes = builder.HostEnvironment.IsDevelopment() }));

builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });
builder.Services.AddTransient<AntiforgeryHandler>();
foreach (var api in ((IConfiguration)builder.Configuration).GetChildren().Where(c => c.Key.EndsWith("_API") || c.Key == "WASM_AUTH_PROVIDER"))
{
    var baseAddress = new Uri(new Uri(builder.HostEnvironment.BaseAddress), api.Value);
    builder.Services.AddHttpClient(api.Key, client => client.BaseAddress = baseAddress)
        .AddHttpMessageHandler<AntiforgeryHandler>();
}

builder.Services.AddSingleton<IJSRuntimeProvider, WasmJSRuntimeProvider>();
builder.Services.AddSingleton<IUnsecureLocalStorageProvider, WasmUnsecureLocalStorageProvider>();
builder.Services.AddSingleton<IStateManager, WasmStateManager>();
builder.Services.AddSingleton<IAppLifecycleProvider, WasmAppLifecycleProvider>();
builder.Services.AddSingleton<IAuthRoutesProvider, WasmAuthRoutesProvider>();
builder.Services.AddSingleton<IExternalLoginProvider, WasmExternalLoginProvider>();
builder.Services.AddSingleton<IParentActivityOrWindowProvider, WasmParentActivityOrWindowProvider>();
builder.Services.AddSingleton<IAssetsService, WasmAssetsService>();
builder.Services.AddSingleton<IAuthProvider, WasmAuthProvider>();
builder.Services.AddSingleton<IAudioService, WasmAudioService>();
builder.Services.AddSingleton<IBranchIOProvider, WasmBranchIOProvider>();
builder.Services.AddSingleton<IBrowser, WasmBrowser>();
builder.Services.AddSingleton<IdentityModel.OidcClient.Browser.IBrowser, WasmOidcBrowser>();
builder.Services.AddSingleton<IClipboardService, WasmClipboard>();
builder.Services.AddSingleton<IConnectivityService, WasmConnectivityService>();
builder.Services.AddSingleton<ICustomAppSettingsProvider, WasmCustomAppSettingsProvider>();
builder.Services.AddSingleton<IHubConnectionProvider, WasmHubConnectionProvider>();
builder.Services.AddSingleton<ILocationProvider, WasmLocationProvider>();
builder.Services.AddSingleton<IMapsProvider, WasmMapsProvider>();
builder.Services.AddSingleton<IMeasurementService, WasmMeasurementService>();
builder.Services.AddSingleton<IPermissionsService, WasmPermissionsService>();
builder.Services.AddSingleton<IPushNotificationService, WasmPushNotificationService>();
builder.Services.AddSingleton<IScreenCaptureProvider, WasmScreenCaptureProvider>();

builder.Services.AddMudServices();
builder.Services.AddUnifiedClientServices();
builder.Services.TryAddSingleton<IClientCredentialTokenProvider, ClientCredentialTokenProvider>();

var host = builder.Build();
await host.Services.ConfigureUnifiedClientServices();
await host.RunAsync();
