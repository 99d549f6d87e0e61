/*
 * Declares platform detection flags, grouped as headless, browser, native MAUI and PWA checks,
 * plus a minimum iOS version test. Notifications are typed by OSInfoNotificationCode.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Utility.Notification;

namespace Selrodex.UnifiedClient.Services
{
    public interface IOSInfoService : IServiceBase<OSInfoNotificationCode>
    {
        // Headless detection
        bool IsMacOS { get; }
        bool IsIOS { get; }
        bool IsIOSorMacOS { get; }
        bool IsAndroid { get; }
        bool IsWindows { get; }

        // Browser detection
        bool IsBrowserMacOS { get; }
        bool IsBrowserIOS { get; }
        bool IsBrowserAndroid { get; }
        bool IsBrowserWindows { get; }

        // Native Device detection (MAUI)
        bool IsMauiMacOS { get; }
        bool IsMauiIOS { get; }
        bool IsMauiAndroid { get; }
        bool IsMauiWindows { get; }

        // PWA detection
        bool IsPwa { get; }

        /// <summary>
        /// Takes only a major version, so it cannot tell minor releases apart.
        /// </summary>
        bool IsIOSVersionAtLeast(int major);        
    }
}
