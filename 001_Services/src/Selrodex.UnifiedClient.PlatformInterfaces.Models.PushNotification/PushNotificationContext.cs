namespace Selrodex.UnifiedClient.PlatformInterfaces.Models.PushNotification;

/// <summary>What a received push notification is about; the subclasses carry the details of each kind.</summary>
public abstract class PushNotificationContext
{
}
