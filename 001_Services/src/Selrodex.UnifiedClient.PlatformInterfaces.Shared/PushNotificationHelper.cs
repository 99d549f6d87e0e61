using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Selrodex.UnifiedClient.PlatformInterfaces.Models.PushNotification;

namespace Selrodex.UnifiedClient.PlatformInterfaces.Shared;

/// <summary>Reads the push notification contexts that the platforms receive as JSON.</summary>
public static class PushNotificationHelper
{
    /// <summary>
    /// Reads a context whose "type" property is "chat", "call" or "meeting"; the other properties are those of
    /// the matching context class (names in any case). Returns null for anything else.
    /// </summary>
    public static PushNotificationContext? DeserializeContext(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        try
        {
            var jObject = JObject.Parse(json);
            var contextType = jObject.GetValue("type", StringComparison.OrdinalIgnoreCase)?.ToString();
            var type = contextType?.ToLowerInvariant() switch
            {
                "chat" => typeof(ChatPushNotificationContext),
                "call" => typeof(CallPushNotificationContext),
                "meeting" => typeof(MeetingPushNotificationContext),
                _ => null
            };

            return type is null ? null : (PushNotificationContext?)jObject.ToObject(type);
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
