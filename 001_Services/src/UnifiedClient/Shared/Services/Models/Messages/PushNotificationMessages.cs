/*
 * Message types for actions started by push notifications, split by source: calls, chats and
 * meetings.
 */
using Microsoft.Extensions.Configuration;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public enum PushNotificationCallActionMessageType
    {
        HandleIncomingCall
    }

    public enum PushNotificationChatActionMessageType
    {
        GoToThread
    }

    public enum PushNotificationMeetingActionMessageType
    {
        HandleMeetingStarted
    }
}
