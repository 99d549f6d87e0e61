/*
 * Contract for local-recording requests between participants, with notifications typed by
 * CallNotificationCodeDM. It lists LocalRecordingParticipantInfo entries and accepts an incoming
 * LocalRecordingRequest or rejects one without an argument. It sends start or stop requests built
 * from LocalRecordingRequestParameters and maps a participant id to a display name.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;

namespace Selrodex.UnifiedClient.ViewModels.Call
{
    public interface ILocalRecordingRequestViewModel : IViewModelBase<CallNotificationCodeDM>
    {
        List<LocalRecordingParticipantInfo> LocalRecordingParticipants { get; }
        IAsyncRelayCommand<LocalRecordingRequest> AcceptLocalRecordingRequestCommand { get; }
        IAsyncRelayCommand RejectLocalRecordingRequestCommand { get; }
        IAsyncRelayCommand<LocalRecordingRequestParameters> SendStartLocalRecordingRequestCommand { get; }
        IAsyncRelayCommand<LocalRecordingRequestParameters> SendStopLocalRecordingRequestCommand { get; }
        string GetDisplayName(string participantId);
    }
}
