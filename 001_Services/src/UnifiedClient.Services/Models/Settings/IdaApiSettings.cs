using Microsoft.Extensions.Configuration;

namespace Selrodex.UnifiedClient.Services.Models.Settings
{
    /// <summary>
    /// Represents settings for the Ida API.
    /// </summary>
    public class IdaApiSettings
    {
        /// <summary>
        /// Gets or initializes the URL for the Ida API.
        /// </summary>
        public string IdaApiUrl { get; init; } = string.Empty;

        /// <summary>
        /// Gets or initializes the token limit for the cross encoding reranker.
        /// </summary>
        public int CrossEncodingRerankerTokenLimit { get; init; } = 65536;
    }
}
