using Microsoft.Extensions.Configuration;

namespace Selrodex.UnifiedClient.Services.Models.Settings
{
    /// <summary>
    /// Represents settings for external applications.
    /// </summary>
    public class ExternalApplicationSettings
    {
        /// <summary>
        /// Gets or initializes the URL for the Postman collection.
        /// </summary>
        public string PostmanCollectionUrl { get; init; } = string.Empty;
    }
}
