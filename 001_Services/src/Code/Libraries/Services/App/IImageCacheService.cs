/*
 * Declares an image reference cache backed by a JavaScript object reference exposed as
 * JSImageCache. It has async calls to get, add, update and clear references by key and to read an
 * image's bytes.
 */
using Selrodex.UnifiedClient.Services.Models.Camera;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.Utility.Notification;
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.Services
{
    public interface IImageCacheService : IServiceBase<ImageCacheNotificationCode>
    {
        IJSObjectReference JSImageCache { get; }

        Task<JSImageReference> GetImageReferenceAsync(string imageReference);

        Task AddImageReferenceAsync(JSImageReference imageReference);

        Task UpdateImageReferenceAsync(JSImageReference imageReference);

        Task ClearImageReferenceAsync(string imageReference);

        Task<byte[]> GetImageBytesAsync(string imageReference);
    }
}
