using System.ComponentModel;
using Selrodex.UnifiedClient.PlatformInterfaces.Models.PushNotification;

namespace Selrodex.UnifiedClient.PlatformInterfaces;

/// <summary>Registers the device for push notifications and acts on the ones it receives.</summary>
public interface IPushNotificationService : INotifyPropertyChanged
{
    bool SupportsPushNotifications { get; }

    IPermissionsService.PermissionStatus CurrentNotificationPermission { get; }

    Task InitializePushNotificationsAsync(bool promptForPermission);

    Task SubscribeUserToPushAsync();

    Task UnsubscribeUserFromPushAsync();

    Task HandlePushNotification(PushNotificationContext pushNotificationContext);
}
