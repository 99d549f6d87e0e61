/*
 * Record pairing a chat push notification context with an action type. The constructor takes the
 * context first and the type second, the reverse of most messages here.
 */
using Selrodex.UnifiedClient.PlatformInterfaces.Models.PushNotification;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public record PushNotificationChatMessage
    {
        public PushNotificationChatMessage(ChatPushNotificationContext chatPushNotificationContext, PushNotificationChatActionMessageType type)
        {
            ChatPushNotificationContext = chatPushNotificationContext;
            Type = type;
        }

        public ChatPushNotificationContext ChatPushNotificationContext { get; init; }
        public PushNotificationChatActionMessageType Type { get; init; }
    }
}
