/*
 * Record reporting an image message type for a cached image item, with a failure reason that
 * defaults to Unknown.
 */
using Selrodex.UnifiedClient.Services.Models.Image;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public record ImageMessage
    {
        public ImageMessage(ImageMessageType type, ImageCacheItem item, ImageFailureReason reason = ImageFailureReason.Unknown)
        {
            Type = type;
            Item = item;
            Reason = reason;
        }

        /// <summary>
        /// Maps a provider result code to a failure reason: AccessDenied and NotFound map to their
        /// namesakes and any other code maps to Unknown.
        /// </summary>
        public static ImageFailureReason FromImageProviderResultCode(ImageProviderResultCode providerResultCode)
        {
            return providerResultCode switch
            {
                ImageProviderResultCode.AccessDenied => ImageFailureReason.AccessDenied,
                ImageProviderResultCode.NotFound => ImageFailureReason.NotFound,
                _ => ImageFailureReason.Unknown
            };
        }

        public ImageMessageType Type { get; init; }

        public ImageFailureReason Reason { get; init; }

        public ImageCacheItem Item { get; init; }
    }
}
