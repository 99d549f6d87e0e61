using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.Image;
using Selrodex.UnifiedClient.Utility.Notification;
using System.Threading;

namespace Selrodex.UnifiedClient.Services
{
    public interface IImageService : IServiceBase, INotificationRaiser<ImageNotificationCode>
    {
        /// <summary>
        /// Gets whether the Image service is enabled or not; which is based on the availability of the graph api service
        /// </summary>
        bool IsGraphApiEnabled { get; }

        ImageServiceState State { get; }

        string GetCurrentUserProfilePicture();

        string GetContactProfilePicture(string userPrincipalName);

        string GetImage(string driveId, string itemId, string guestAccessToken = "", bool alwaysTryGuestAccess = false, bool ignoreCache = false);

        ImageCacheItem CacheImage(string image, string itemId, bool readWithDelegatedAccess = false);

        string GetThumbnail(string driveId, string itemId, CancellationToken cancellationToken, string guestAccessToken = "", bool alwaysTryGuestAccess = false, bool ignoreCache = false);
    }
}
