using Microsoft.Extensions.Configuration;

namespace Selrodex.UnifiedClient.Services.Models.Settings
{
    /// <summary>
    /// Represents settings for the search service.
    /// </summary>
    public class SearchServiceSettings
    {
        /// <summary>
        /// Gets or initializes the URL for the search service Graph API.
        /// </summary>
        public string GraphUrl { get; init; } = string.Empty;
    }
}
