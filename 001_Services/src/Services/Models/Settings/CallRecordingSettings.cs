/*
 * Holds the call recording API URL, init-only and empty by default.
 */
namespace Selrodex.UnifiedClient.Services.Models.Settings;

public class CallRecordingSettings
{
    public string CallRecordingApiUrl { get; init; } = string.Empty;
}
