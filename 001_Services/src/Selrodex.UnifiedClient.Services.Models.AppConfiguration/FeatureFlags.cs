/*
 * Feature flag names kept as constants, so every lookup uses the same spelling.
 */
namespace Selrodex.UnifiedClient.Services.Models.AppConfiguration;

public static class FeatureFlags
{
    public const string CallTranscription = "CallTranscription";
}
