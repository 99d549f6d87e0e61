/*
 * Flashlight commands with notifications typed by CallNotificationCodeDM: parameterless start and
 * stop for the local device, and start and stop commands that take a string for a remote
 * participant.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels.Call
{
    public interface IFlashlightViewModel : IViewModelBase<CallNotificationCodeDM>
    {
        IAsyncRelayCommand StartFlashlightCommand { get; }
        IAsyncRelayCommand StopFlashlightCommand { get; }
        IAsyncRelayCommand<string> StartRemoteParticipantFlashlightCommand { get; }
        IAsyncRelayCommand<string> StopRemoteParticipantFlashlightCommand { get; }
    }
}
