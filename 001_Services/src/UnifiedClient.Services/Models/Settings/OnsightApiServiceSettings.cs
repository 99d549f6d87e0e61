using Microsoft.Extensions.Configuration;

namespace Selrodex.UnifiedClient.Services.Models.Settings
{
    /// <summary>
    /// Represents settings for the Onsight API service.
    /// </summary>
    public class OnsightApiServiceSettings
    {
        /// <summary>
        /// Gets or initializes the URL for the Onsight API service.
        /// </summary>
        public string OnsightApiUrl { get; init; } = string.Empty;
    }
}
