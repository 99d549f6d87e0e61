// Stand-in for the Syncfusion.Blazor and Syncfusion.Licensing packages: service and licence registration, which the stand-in viewer does not need.
using Microsoft.Extensions.DependencyInjection;

namespace Syncfusion.Blazor
{
    public static class SyncfusionBlazorServiceCollectionExtensions
    {
        public static IServiceCollection AddSyncfusionBlazor(this IServiceCollection services) => services;
    }
}

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
