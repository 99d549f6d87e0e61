/*
 * Describes a meeting push notification; PushNotificationHelper.DeserializeContext builds it when
 * the JSON "type" is "meeting", matching properties by name in any case.
 */
namespace Selrodex.UnifiedClient.PlatformInterfaces.Models.PushNotification;

public enum MeetingPushNotificationActionType
{
    None,
    NewMeeting
}

public enum MeetingPushNotificationResponseActionType
{
    None,
    OpenMeeting
}

/// <summary>A push notification about a meeting.</summary>
public class MeetingPushNotificationContext : PushNotificationContext
{
    public MeetingPushNotificationActionType Action { get; set; }

    public MeetingPushNotificationResponseActionType ResponseAction { get; set; }

    public string MeetingId { get; set; } = string.Empty;

    /// <summary>
    /// Nullable, so a payload without it leaves null, whereas a missing MeetingId stays an empty
    /// string.
    /// </summary>
    public string? CollectionId { get; set; }
}
