/*
 * Record pairing a call push notification context with an action type. The constructor takes the
 * context first and the type second, the reverse of most messages here.
 */
using Selrodex.UnifiedClient.PlatformInterfaces.Models.PushNotification;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public record PushNotificationCallMessage
    {
        public PushNotificationCallMessage(CallPushNotificationContext callPushNotificationContext, PushNotificationCallActionMessageType type)
        {
            CallPushNotificationContext = callPushNotificationContext;
            Type = type;
        }

        public CallPushNotificationContext CallPushNotificationContext { get; init; }
        public PushNotificationCallActionMessageType Type { get; init; }
    }
}
