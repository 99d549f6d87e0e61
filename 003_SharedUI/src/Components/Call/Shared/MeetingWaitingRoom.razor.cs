using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Selrodex.UnifiedClient.Utility.Extensions;
using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;
public partial class MeetingWaitingRoom : NowComponent, IDisposable {
    [Inject]
    private IParticipantsViewModel participantsViewModel { get; set; } = default!;

    private ParticipantStreamInfo LocalParticipantStream => participantsViewModel?.LocalParticipantStream;

    private bool ShowVideo => LocalParticipantStream?.VideoStreamInfo?.VideoStreamViewModel is not null &&
        LocalParticipantStream.VideoStreamInfo.IsRendering &&
        // Don't show video if localparticipantstream contains an old linked call
        (participantsViewModel.CallState == CallState.IncomingCall ||
        participantsViewModel.CallState == CallState.Waiting);

    private string WaitingMessage => GetWaitingMessage(participantsViewModel.CallState);

    public void Dispose() {
        base.Dispose();
    }

    private string GetWaitingMessage(CallState callState) {
        return callState switch {
            CallState.Idle => $"{CallStateUtility.GetCallStateDisplayString(callState)}...",
            CallState.IncomingCall => $"{Resources.Strings.WaitingInLobby}...",
            CallState.Waiting => $"{Resources.Strings.WaitingForParticipantsToJoin}...",
            CallState.OutGoingCall => $"{CallStateUtility.GetCallStateDisplayString(callState)}...",
            CallState.Live => $"{CallStateUtility.GetCallStateDisplayString(callState)}...",
            CallState.Error => $"{CallStateUtility.GetCallStateDisplayString(callState)}...",
            CallState.Disconnecting => $"{CallStateUtility.GetCallStateDisplayString(callState)}...",
            _ => string.Empty
        };
    }
}
