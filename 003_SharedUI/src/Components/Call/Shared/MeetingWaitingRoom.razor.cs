/*
 * Derives the waiting-room display from the injected participants view model: whether to show the
 * local participant's video and which waiting text fits the call state. Both are computed
 * properties, so they are read again from the view model on every access.
 */
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Selrodex.UnifiedClient.Utility.Extensions;
using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;
public partial class MeetingWaitingRoom : NowComponent, IDisposable {
    [Inject]
    private IParticipantsViewModel participantsViewModel { get; set; } = default!;

    /// <summary>
    /// Null when either the view model or its local stream is missing, so ShowVideo reads it
    /// through null-conditionals.
    /// </summary>
    private ParticipantStreamInfo LocalParticipantStream => participantsViewModel?.LocalParticipantStream;

    /// <summary>
    /// True only when a video stream view model exists, it is rendering, and the call is InLobby or
    /// Connected. A rendering stream during Connecting gives false.
    /// </summary>
    private bool ShowVideo => LocalParticipantStream?.VideoStreamInfo?.VideoStreamViewModel is not null &&
        LocalParticipantStream.VideoStreamInfo.IsRendering &&
        // Don't show video if localparticipantstream contains an old linked call
        (participantsViewModel.CallState == CallState.InLobby ||
        participantsViewModel.CallState == CallState.Connected);

    /// <summary>
    /// Unlike LocalParticipantStream, this reads CallState without a null check on the view model.
    /// </summary>
    private string WaitingMessage => GetWaitingMessage(participantsViewModel.CallState);

    public void Dispose() {
        base.Dispose();
    }

    /// <summary>
    /// InLobby and Connected use resource strings, while the other listed states use
    /// CallStateUtility's display string. Each result ends with "...", and any unlisted state gives
    /// an empty string.
    /// </summary>
    private string GetWaitingMessage(CallState callState) {
        return callState switch {
            CallState.Connecting => $"{CallStateUtility.GetCallStateDisplayString(callState)}...",
            CallState.InLobby => $"{Resources.Strings.WaitingInLobby}...",
            CallState.Connected => $"{Resources.Strings.WaitingForParticipantsToJoin}...",
            CallState.Ringing => $"{CallStateUtility.GetCallStateDisplayString(callState)}...",
            CallState.Accepting => $"{CallStateUtility.GetCallStateDisplayString(callState)}...",
            CallState.Disconnected => $"{CallStateUtility.GetCallStateDisplayString(callState)}...",
            CallState.Disconnecting => $"{CallStateUtility.GetCallStateDisplayString(callState)}...",
            _ => string.Empty
        };
    }
}
