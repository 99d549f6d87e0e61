using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using MudBlazor.Services;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.PlatformInterfaces.Interfaces.Auth;
using Selrodex.UnifiedClient.Wasm;
using Selrodex.UnifiedClient.Wasm.PlatformServices;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });
builder.Services.AddTransient<AntiforgeryHandler>();
foreach (var api in builder.Configuration.GetSection("ApiBaseAddresses").GetChildren())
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

var host = builder.Build();
await host.RunAsync();
