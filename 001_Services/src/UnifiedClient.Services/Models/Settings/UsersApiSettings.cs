using Microsoft.Extensions.Configuration;

namespace Selrodex.UnifiedClient.Services.Models.Settings
{
    /// <summary>
    /// Represents settings for the Users API.
    /// </summary>
    public class UsersApiSettings
    {
        /// <summary>
        /// Gets or sets the URL for the Users API.
        /// </summary>
        public string Url { get; init; } = string.Empty;
    }
}
