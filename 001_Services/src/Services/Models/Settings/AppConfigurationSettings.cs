/*
 * Holds a single configuration Url, init-only and empty by default.
 */
namespace Selrodex.UnifiedClient.Services.Models.Settings;

public class AppConfigurationSettings
{
    public string Url { get; init; } = string.Empty;
}
