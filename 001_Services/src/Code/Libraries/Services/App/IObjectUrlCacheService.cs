/*
 * Declares an object URL registry: a URL is added synchronously, and its data is read as bytes or
 * removed asynchronously.
 */
using Selrodex.UnifiedClient.Utility.Notification;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services
{
    public interface IObjectUrlCacheService : IServiceBase<ObjectUrlCacheNotificationCode>
    {
        void AddObjectUrl(string objectUrl);

        Task<byte[]> GetObjectUrlDataAsync(string objectUrl);

        Task RemoveObjectUrlAsync(string objectUrl);
    }
}
