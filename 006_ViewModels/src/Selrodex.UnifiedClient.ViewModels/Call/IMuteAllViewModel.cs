using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels.Call
{
    /// <summary>
    /// Defines the contract for a view model supporting the <see cref="MudWrappersCommon.Shared.MuteAll"/> Blazor component. This
    /// view model is responsible for determining when all remote participants are muted/unmuted and provides a command for muting
    /// all remote participants.
    /// </summary>
    public interface IMuteAllViewModel: IViewModelBase<CallNotificationCodeDM>
    {
        /// <summary>
        /// Returns true if all remote participants are currently muted; false otherwise.
        /// </summary>
        bool IsAllRemoteParticipantsMuted { get; }

        /// <summary>
        /// An <see cref="IAsyncRelayCommand"/> used to mute all remote participants.
        /// </summary>
        IAsyncRelayCommand MuteAllRemoteParticipantsCommand { get; }
    }
}
