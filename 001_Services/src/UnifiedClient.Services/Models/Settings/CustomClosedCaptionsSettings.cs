using Microsoft.Extensions.Configuration;

namespace Selrodex.UnifiedClient.Services.Models.Settings
{
    /// <summary>
    /// Represents the settings for custom closed captions.
    /// </summary>
    public class CustomClosedCaptionsSettings
    {
        /// <summary>
        /// Gets or sets the region for the closed captions.
        /// </summary>
        public string Region { get; init; } = string.Empty;
    }
}
