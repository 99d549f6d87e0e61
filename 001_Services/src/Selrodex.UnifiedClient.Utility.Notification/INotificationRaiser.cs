namespace Selrodex.UnifiedClient.Utility.Notification;

/// <summary>An object that raises notifications with a payload.</summary>
public interface INotificationRaiser<TCode, TPayload>
    where TCode : Enum
    where TPayload : class
{
    event NotificationHandler<TCode, TPayload> NotificationRaised;
}

/// <summary>An object that raises notifications whose payload is any object.</summary>
public interface INotificationRaiser<TCode> : INotificationRaiser<TCode, object>
    where TCode : Enum
{
}
