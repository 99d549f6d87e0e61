/*
 * Severity levels for Application Insights telemetry, ordered from Verbose to Critical.
 */
namespace Selrodex.UnifiedClient.Services.Models.Logging;

public enum ApplicationInsightsSeverityLevel
{
    Verbose,
    Information,
    Warning,
    Error,
    Critical
}
