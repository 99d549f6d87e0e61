using Selrodex.UnifiedClient.Services.Models.Content;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services
{
    public interface IImageProvider : INotifyPropertyChanged
    {
        int MaxBatchSize { get; }

        /// <summary>
        /// Gets a Profile Picture for a user from Sharepoint.
        /// </summary>
        /// <param name="username">Should be a UPN for a user.</param>
        Task<ImageProviderResult> GetProfilePictureAsync(string username);

        /// <summary>
        /// Gets a Profile Picture for a list of user from Sharepoint.
        /// </summary>
        /// <param name="usernames">Should be a list of UPN for users.</param>
        Task<Dictionary<string, ImageProviderResult>> GetProfilePicturesAsync(HashSet<string> usernames);

        /// <summary>
        /// Gets an image from SharePoint.
        /// </summary>
        /// <param name="id">The share link id.</param>
        Task<ImageProviderResult> GetImageAsync(string id);

        /// <summary>
        /// Gets a thumbnail from SharePoint.
        /// </summary>
        /// <param name="id">The share link id.</param>
        /// <param name="cancellationToken">A token for cancelling the operation.</param>
        Task<ImageProviderResult> GetThumbnailAsync(string id, CancellationToken cancellationToken);

        /// <summary>
        /// Gets an image from SharePoint as a guest.
        /// </summary>
        /// <param name="driveId">The share link id.</param>
        Task<ImageProviderResult> GetImageAsGuestAsync(string driveId, string guestAccessToken);

        /// <summary>
        /// Gets a thumbnail from SharePoint as a guest.
        /// </summary>
        /// <param name="driveId">The share link id.</param>
        /// <param name="guestAccessToken">The guest JWT token to use in the HTTP query.</param>
        Task<ImageProviderResult> GetThumbnailAsGuestAsync(string driveId, string guestAccessToken, CancellationToken cancellationToken);
    }
}
