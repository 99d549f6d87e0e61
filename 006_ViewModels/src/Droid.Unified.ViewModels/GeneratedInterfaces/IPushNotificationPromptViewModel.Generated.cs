/*
 * Declares a view model reporting whether push notifications are supported, their current
 * permission status and whether to prompt for them. It also offers async allow and deny actions,
 * plus a check and a deny action for a PWA install prompt.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.PlatformInterfaces;

namespace Selrodex.UnifiedClient.ViewModels;

public partial interface IPushNotificationPromptViewModel : IViewModelBase, INotifyPropertyChanged
{
    bool SupportsPushNotifications { get; }

    /// <summary>
    /// PermissionStatus is a type nested inside IPermissionsService.
    /// </summary>
    IPermissionsService.PermissionStatus CurrentNotificationPermission { get; }

    bool ShowPromptForPushNotifications { get; }
    Task<bool> GetShowPromptForPwaInstallAsync();
    Task AllowPushNotificationsAsync();
    Task DenyPushNotificationsAsync();
    Task DenyPwaInstallAsync();
}
