/*
 * Holds the Outlook add-in URL, init-only and empty by default.
 */
namespace Selrodex.UnifiedClient.Services.Models.Settings;

public class AppsIntegrationSettings
{
    public string OutlookAddInUrl { get; init; } = string.Empty;
}
