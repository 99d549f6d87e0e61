/*
 * Local-recording control with notifications typed by CallNotificationCodeDM: an
 * IsLocalRecordingActive flag plus parameterless start and stop commands.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels.Call
{
    public interface ILocalCallRecordingViewModel : IViewModelBase<CallNotificationCodeDM>
    {
        bool IsLocalRecordingActive { get; }

        IAsyncRelayCommand StartLocalRecordingCommand { get; }
        IAsyncRelayCommand StopLocalRecordingCommand { get; }
    }
}
