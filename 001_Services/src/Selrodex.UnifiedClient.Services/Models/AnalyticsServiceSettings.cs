/*
 * Holds a PowerBIUrl and an Environment name, both init-only and empty by default.
 */
using Microsoft.IdentityModel.Tokens;

namespace Selrodex.UnifiedClient.Services.Models.Settings;

public class AnalyticsServiceSettings
{
    public string PowerBIUrl { get; init; } = string.Empty;

    public string Environment { get; init; } = string.Empty;
}
