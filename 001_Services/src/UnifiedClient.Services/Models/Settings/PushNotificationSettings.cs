using Microsoft.Extensions.Configuration;

namespace Selrodex.UnifiedClient.Services.Models.Settings
{
    /// <summary>
    /// Represents settings for push notifications.
    /// </summary>
    public class PushNotificationSettings
    {
        /// <summary>
        /// Gets or initializes the registry URL for the push notifications.
        /// </summary>
        public string RegistryUrl { get; init; } = string.Empty;

        /// <summary>
        /// Gets or initializes the public key for web push notifications.
        /// </summary>
        public string WebPushPublicKey { get; init; } = string.Empty;
    }
}
