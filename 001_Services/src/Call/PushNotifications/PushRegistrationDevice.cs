using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace Selrodex.UnifiedClient.Services.Services.PushNotifications;

/// <summary>
/// Represents device registration information for the PushRegistrationService to register for message push notifications.
/// </summary>
public class PushRegistrationDevice
{
    /// <summary>
    /// Gets or sets the platform of the user.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public PushRegistrationPlatform Platform { get; set; } = PushRegistrationPlatform.Android;

    /// <summary>
    /// Gets or sets the device Id;
    /// </summary>
    public string DeviceId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the APNs Device Token or FCM Device Token for mobile apps and registration tokens for PWA/web apps.
    /// </summary>
    public string DeviceToken { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the application's id.
    /// </summary>
    public string ApplicationId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the p256dh value.
    /// </summary>
    public string EncryptionKey { get; set; } = string.Empty;
}
