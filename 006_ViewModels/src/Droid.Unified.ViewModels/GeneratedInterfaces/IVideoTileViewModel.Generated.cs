using System.Threading.Tasks;
using Selrodex.UnifiedClient.Utility.Notification;

namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>
/// ViewModel that interacts with the videoTileView.razor. Will allow for controlled
/// access to a VideoTile's JavaScript instance.
/// </summary>
public partial interface IVideoTileViewModel : IViewModelBase<VideoTileNotificationCodeDM>
{
    /// <summary>
    /// Call this to determine if the iOS Squished Video bug fix feature should be enabled.
    /// Only iOS 17+ will be expected to use this fix.
    /// </summary>
    /// <returns></returns>
    Task<bool> GetIOSSquishedVideoBugFixFeatureEnabledAsync();
}
