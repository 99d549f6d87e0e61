/*
 * Answering a participant's microphone control request: accept takes a
 * ParticipantControlEnableRequest, reject takes no argument, and GetDisplayName maps a participant
 * id to a display name.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels.Call
{
    public interface IMicrophoneControlRequestViewModel : IViewModelBase<CallNotificationCodeDM>
    {
        IAsyncRelayCommand<ParticipantControlEnableRequest> AcceptMicrophoneControlRequestCommand { get; }
        IAsyncRelayCommand RejectMicrophoneControlRequestCommand { get; }
        string GetDisplayName(string participantId);
    }
}
