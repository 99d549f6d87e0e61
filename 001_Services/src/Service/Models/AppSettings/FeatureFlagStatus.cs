/*
 * Pairs a feature flag's name with whether it is enabled.
 */
namespace Selrodex.UnifiedClient.Services.Models.AppConfiguration
{
    public class FeatureFlagStatus
    {
        public string Name { get; set; } = string.Empty;
        public bool Enabled { get; set; }
    }
}
