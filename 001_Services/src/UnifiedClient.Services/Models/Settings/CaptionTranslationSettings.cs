using Microsoft.Extensions.Configuration;

namespace Selrodex.UnifiedClient.Services.Models.Settings
{
    /// <summary>
    /// Represents settings for the caption Translation service.
    /// </summary>
    public class CaptionTranslationSettings
    {
        /// <summary>
        /// Gets or initializes the URL for the caption Translation API.
        /// </summary>
        public string CaptionTranslationApiUrl { get; init; } = string.Empty;
    }
}
