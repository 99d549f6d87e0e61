/*
 * Gets a video by drive item id, with an application-token-on-failure flag.
 */
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services;

public interface IGraphVideoProvider
{
    Task<VideoProviderResult> GetVideoAsync(string itemDriveId, bool tryApplicationTokenOnFailure);
}
