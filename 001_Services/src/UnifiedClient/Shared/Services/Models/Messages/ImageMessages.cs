/*
 * Message types for fetching profile pictures, images and thumbnails, each with a failure
 * counterpart, and the reason a fetch failed.
 */
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.Contacts;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public enum ImageMessageType
    {
        GotProfilePicture,
        GotImage,
        GotThumbnail,
        FailedToGetProfilePicture,
        FailedToGetImage,
        FailedToGetThumbnail
    }

    public enum ImageFailureReason
    {
        Unknown = 0,
        NotFound = 1,
        AccessDenied = 2
    }
}
