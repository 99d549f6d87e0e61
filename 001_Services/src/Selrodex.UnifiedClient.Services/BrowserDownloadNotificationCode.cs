/*
 * Declares no codes; IBrowserDownloadService uses it as its notification type.
 */
namespace Selrodex.UnifiedClient.Services;

public enum BrowserDownloadNotificationCode
{
}
