/*
 * Push notification registration: the device platform, and a web provider contract that registers
 * a device, unregisters it and fetches the web push public key.
 */
using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.Services.Services.PushNotifications
{
    public enum PushRegistrationPlatform
    {
        Apple,
        Android,
        Windows,
        Web
    }

    public interface IPushNotificationsApiWebProvider
    {
        Task<bool> RegisterAsync(string applicationId, string deviceId, string encryptionKey, string deviceToken, PushRegistrationPlatform platform);
        Task UnregisterAsync();
        Task<string> GetWebPushPublicKeyAsync(string applicationId);
    }
}
