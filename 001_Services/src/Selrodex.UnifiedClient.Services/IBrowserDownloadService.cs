/*
 * Starts a download from a URL; its notification code enum has no members.
 */
namespace Selrodex.UnifiedClient.Services;

public interface IBrowserDownloadService : IServiceBase<BrowserDownloadNotificationCode>
{
    Task TriggerBrowserDownloadAsync(string downloadUrl);
}
