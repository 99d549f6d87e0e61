namespace Selrodex.UnifiedClient.PlatformInterfaces.Models.PushNotification;

public enum CallPushNotificationActionType
{
    None,
    IncomingCall
}

/// <summary>How the user answered a call notification.</summary>
public enum CallPushNotificationResponseActionType
{
    None,
    Decline,
    AcceptAudio,
    AcceptVideo
}

/// <summary>A push notification about an incoming call.</summary>
public class CallPushNotificationContext : PushNotificationContext
{
    public CallPushNotificationActionType Action { get; set; }

    public CallPushNotificationResponseActionType ResponseAction { get; set; }

    public string CallId { get; set; } = string.Empty;

    /// <summary>The calling service's incoming call payload, handed on to the call agent.</summary>
    public string IncomingCallContext { get; set; } = string.Empty;
}
