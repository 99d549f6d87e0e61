using Microsoft.Extensions.Configuration;

namespace Selrodex.UnifiedClient.Services.Models.Settings
{
    /// <summary>
    /// Represents settings for the caption ingest service.
    /// </summary>
    public class CaptionIngestSettings
    {
        /// <summary>
        /// Gets or initializes the URL for the caption ingest API.
        /// </summary>
        public string CaptionIngestApiUrl { get; init; } = string.Empty;
    }
}
