/*
 * Loads the list of app integrations from a JSON resource embedded in this assembly and publishes
 * it as an observable collection. GetAppIntegrations reads the resource and deserializes it with
 * camel-case names. It then patches the Outlook add-in install link from settings when one is
 * configured, and fills white-labelled details into mobile app entries. Finally it replaces the
 * whole collection.
 */
using System.Collections.ObjectModel;
using System.Text.Json;

using CommunityToolkit.Mvvm.ComponentModel;

using Selrodex.UnifiedClient.Services.Models.Apps;
using Selrodex.UnifiedClient.Services.Services.Apps;
using Selrodex.UnifiedClient.WhiteLabelling;

namespace Selrodex.UnifiedClient.Services;

public partial class AppIntegrationService(ISettingsService settingsService,
                                          IBaseServices baseServices) : ServiceBase<AppIntegrationNotificationCode>(baseServices), IAppIntegrationService
{
    /// <summary>
    /// Manifest resource name. It must match the embedded resource's full name, including the
    /// namespace prefix, or ReadStream returns an empty string.
    /// </summary>
    const string JsonFile = "Selrodex.UnifiedClient.Services.Assets.AppsList.json";
    private readonly ISettingsService settingsService = settingsService;

    [ObservableProperty]
    private ObservableCollection<AppIntegration> appIntegrations = [];

    public async Task GetAppIntegrations()
    {
        var appIntegrationsJson = await ReadStream(JsonFile);
        var appIntegrations = JsonSerializer.Deserialize<List<AppIntegration>>(appIntegrationsJson, new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });

        // A JSON literal null deserializes to null, in which case the current collection is left
        // as it is.
        if (appIntegrations != null)
        {
            if (!string.IsNullOrEmpty(settingsService.AppsIntegrationSettings.OutlookAddInUrl))
            {
                // Each Find takes the first match by exact, case-sensitive comparison. If the
                // group, the app or the Install action is absent, the link is simply not changed.
                var appIntegration = appIntegrations.Find(a => a.Id == "msteam");
                if (appIntegration != null)
                {
                    var application = appIntegration.Apps.Find(a => a.Id == "outlookaddin");
                    if (application != null)
                    {
                        var action = application.Actions.Find(a => a.Text == "Install");
                        if (action != null)
                        {
                            action.Link = settingsService.AppsIntegrationSettings.OutlookAddInUrl;
                        }
                    }
                }
            }

            UpdateAppDetails(appIntegrations);

            // A new collection is built rather than editing the old one, so bound views receive
            // one replacement instead of item-by-item changes.
            AppIntegrations = new ObservableCollection<AppIntegration>(appIntegrations);
            OnPropertyChanged(nameof(AppIntegrations));
        }
    }

    private static async Task<string> ReadStream(string resourceName)
    {
        // Get the currently executing assembly
        var currentAssembly = System.Reflection.Assembly.GetExecutingAssembly();

        using var stream = currentAssembly.GetManifestResourceStream(resourceName);
        if (stream != null)
        {
            using var reader = new StreamReader(stream);
            return await reader.ReadToEndAsync();
        }

        // Return empty string if the resource cannot be found
        return string.Empty;
    }

    private static void UpdateAppDetails(List<AppIntegration> appIntegrations)
    {
        foreach (var appIntegration in appIntegrations)
        {
            foreach (var app in appIntegration.Apps)
            {
                // Only entries in the mobileapps group whose image is empty are overwritten;
                // entries that already carry an image keep their JSON values. Every action of such
                // an entry gets the Android download link.
                if (appIntegration.Id == "mobileapps" &&
                    string.IsNullOrEmpty(app.Image))
                {
                    app.Image = WhiteLabelling.WhiteLabelling.AppIcon;
                    app.Name = WhiteLabelling.WhiteLabelling.AndroidAppName;
                    app.Description = WhiteLabelling.WhiteLabelling.AndroidDescription;
                    foreach (var action in app.Actions)
                    {
                        action.Link = WhiteLabelling.WhiteLabelling.AndroidDownloadLink;
                    }
                }
            }
        }
    }
}
