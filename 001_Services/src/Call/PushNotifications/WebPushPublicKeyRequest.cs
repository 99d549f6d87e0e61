namespace Selrodex.UnifiedClient.Services.Services.PushNotifications;

/// <summary>
/// Represents a request to retrieve the public key for WebPush devices.
/// </summary>
internal class WebPushPublicKeyRequest
{
    /// <summary>
    /// Gets or sets the device information associated with the WebPush request.
    /// </summary>
    public PushRegistrationDevice DeviceInfo { get; set; } = new();
}
