/*
 * Pairs a received meeting push notification with the action type to take; as a record, equality
 * compares both values, the context by reference because it is a class.
 */
using Selrodex.UnifiedClient.PlatformInterfaces.Models.PushNotification;

namespace Selrodex.UnifiedClient.Services.Messages;

public record PushNotificationMeetingMessage
{
    public PushNotificationMeetingMessage(MeetingPushNotificationContext meetingPushNotificationContext, PushNotificationMeetingActionMessageType type)
    {
        MeetingPushNotificationContext = meetingPushNotificationContext;
        Type = type;
    }

    public MeetingPushNotificationContext MeetingPushNotificationContext { get; init; }

    public PushNotificationMeetingActionMessageType Type { get; init; }
}
