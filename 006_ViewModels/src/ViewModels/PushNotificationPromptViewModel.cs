/*
 * Decides whether to show the browser push-notification prompt and the iOS install-as-app prompt,
 * keeping the user's answers in user settings under the three key constants. The push prompt flag
 * is recomputed whenever the push service reports a change to its permission or support
 * properties, and both Allow and Deny record that the user was asked. Asking whether to show the
 * install prompt also marks it as prompted.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Extensions;
using static Selrodex.UnifiedClient.PlatformInterfaces.IPermissionsService;

namespace Selrodex.UnifiedClient.ViewModels;
public partial class PushNotificationPromptViewModel : ViewModelBase, IPushNotificationPromptViewModel
{
    public const string PromptedForPushNotificationsKey = "PromptedForPushNotifications";
    public const string PromptedForPwaInstallKey = "PromptedForPwaInstall";
    public const string DeniedPwaInstallKey = "DeniedPwaInstall";

    [ObservableProperty]
    private PermissionStatus _currentNotificationPermission;

    [ObservableProperty]
    private bool _supportsPushNotifications;

    [ObservableProperty]
    private bool _showPromptForPushNotifications;

    private readonly IPushNotificationService _pushNotificationService;
    private readonly IUserSettingsService _userSettingsService;
    private readonly IOSInfoService _osInfoService;

    public PushNotificationPromptViewModel(
        IPushNotificationService pushNotificationService,
        IUserSettingsService userSettingsService,
        IOSInfoService osInfoService)
    {
        _pushNotificationService = pushNotificationService;
        _userSettingsService = userSettingsService;
        _osInfoService = osInfoService;

        // Both properties share one callback, so a change to either re-runs the whole prompt
        // decision.
        _pushNotificationService.RegisterPropertyChangedCallback(s => s.CurrentNotificationPermission, UpdateShowPromptForPushNotificationsAsync);
        _pushNotificationService.RegisterPropertyChangedCallback(s => s.SupportsPushNotifications, UpdateShowPromptForPushNotificationsAsync);
    }

    public async Task AllowPushNotificationsAsync()
    {
        // The prompted flag is written before initialization starts, so a later recompute keeps
        // the prompt hidden.
        await _userSettingsService.SetAsync(PromptedForPushNotificationsKey, true);
        await _pushNotificationService.InitializePushNotificationsAsync(true);
    }

    public async Task DenyPushNotificationsAsync()
    {
        await _userSettingsService.SetAsync(PromptedForPushNotificationsKey, true);
    }

    public async Task<bool> GetShowPromptForPwaInstallAsync()
    {
        // "DeniedPwaInstall" supersedes "PromptedForPwaInstall"
        bool promptedForPwaInstall = await _userSettingsService.GetAsync(DeniedPwaInstallKey, false) || await _userSettingsService.GetAsync(PromptedForPwaInstallKey, false);

        bool shouldPrompt = _osInfoService.IsBrowserIOS && !_osInfoService.IsPwa && !promptedForPwaInstall;

        if (shouldPrompt)
        {
            // For example, an iOS browser outside a PWA with neither key set gets true once, and
            // every later call returns false.
            await _userSettingsService.SetAsync(PromptedForPwaInstallKey, true);
        }

        return shouldPrompt;
    }

    public async Task DenyPwaInstallAsync()
    {
        await _userSettingsService.SetAsync(DeniedPwaInstallKey, true);
    }

    private async void UpdateShowPromptForPushNotificationsAsync()
    {
        var wasPromptedForPushNotifications = await _userSettingsService.GetAsync(PromptedForPushNotificationsKey, false);
        // The prompt shows only in a browser, with push supported, never asked before and
        // permission still Unknown, and any other permission status hides it.
        ShowPromptForPushNotifications = OperatingSystem.IsBrowser() &&
            !wasPromptedForPushNotifications &&
            _pushNotificationService.SupportsPushNotifications &&
            _pushNotificationService.CurrentNotificationPermission == PermissionStatus.Unknown;

        CurrentNotificationPermission = _pushNotificationService.CurrentNotificationPermission;
        SupportsPushNotifications = _pushNotificationService.SupportsPushNotifications;
    }
}
