namespace Selrodex.UnifiedClient.Services.Services.PushNotifications;

/// <summary>
/// Represents the request payload for registering a push token.
/// </summary>
public class RegisterPushTokenRequest
{
    /// <summary>
    /// Gets or sets the device information associated with this request.
    /// </summary>
    public PushRegistrationDevice DeviceInfo { get; set; } = new();
}
