using Microsoft.Extensions.Configuration;

namespace Selrodex.UnifiedClient.Services.Models.Settings
{
    /// <summary>
    /// Represents settings for the chat service.
    /// </summary>
    public class ChatServiceSettings
    {
        /// <summary>
        /// Gets or initializes the URL for the chat service API.
        /// </summary>
        public string ApiUrl { get; init; } = string.Empty;
    }
}
