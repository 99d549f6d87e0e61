/*
 * Describes a chat push notification; PushNotificationHelper.DeserializeContext builds it when the
 * JSON "type" is "chat", matching property names in any case.
 */
namespace Selrodex.UnifiedClient.PlatformInterfaces.Models.PushNotification;

public enum ChatPushNotificationActionType
{
    None,
    NewMessagesReceived
}

/// <summary>A push notification about a chat thread.</summary>
public class ChatPushNotificationContext : PushNotificationContext
{
    public ChatPushNotificationActionType Action { get; set; }

    public string ChatThreadId { get; set; } = string.Empty;
}
