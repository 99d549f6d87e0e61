/*
 * Holds an Application Insights connection string, empty until set.
 */
namespace Selrodex.UnifiedClient.Services.Models.Settings;

public class ApplicationInsightsSettings
{
    public string ConnectionString { get; set; } = string.Empty;
}
