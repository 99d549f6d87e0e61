/*
 * Extension methods that register the shared UI state services and the Syncfusion Blazor
 * components in a dependency injection container.
 */
using Selrodex.UnifiedClient.SharedUI.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Syncfusion.Blazor;
using Syncfusion.Licensing;

namespace Selrodex.UnifiedClient.SharedUI;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddSharedUISharedStateClasses(this IServiceCollection services)
    {
        // Each TryAdd call keeps any earlier registration, so a host can supply its own
        // implementation by registering it first. The singletons share state across the app, while
        // IChatLink gets one instance per scope.
        services.TryAddSingleton<IDrawerManager, DrawerManager>();
        services.TryAddSingleton<IKnowledgeCollectionDrawerManager, KnowledgeCollectionDrawerManager>();
        services.TryAddSingleton<INavigationService, NavigationService>();
        services.TryAddSingleton<IActivityMonitor, ActivityMonitor>();
        services.TryAddScoped<IChatLink, ChatLink>();
        return services;
    }

    public static IServiceCollection AddSyncFusion(this IServiceCollection services, IConfigurationSection keySection)
    {
        // A null section value is passed to RegisterLicense as an empty string rather than null.
        SyncfusionLicenseProvider.RegisterLicense(keySection.Value ?? string.Empty);
        services.AddSyncfusionBlazor();
        services.AddMemoryCache();
        return services;
    }
}
