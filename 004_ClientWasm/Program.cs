using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Selrodex.UnifiedClient.SharedUI;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.Wasm;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");
// Services are checked when first resolved, not when the container is built (some handlers are registered by type but made by factories).
builder.ConfigureContainer(new DefaultServiceProviderFactory(new ServiceProviderOptions { ValidateScopes = builder.HostEnvironment.IsDevelopment() }));

builder.Services.AddWasmPlatformServices(builder.Configuration, builder.HostEnvironment.BaseAddress);
builder.Services.AddUnifiedClientViewModels();
builder.Services.AddSharedUISharedStateClasses();
builder.Services.AddSyncFusion(builder.Configuration.GetSection("SyncfusionLicenseKey"));

var host = builder.Build();
await host.Services.ConfigureUnifiedClientViewModelsAsync();
await host.RunAsync();
