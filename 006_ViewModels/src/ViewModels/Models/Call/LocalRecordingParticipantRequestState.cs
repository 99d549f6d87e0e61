namespace Selrodex.UnifiedClient.ViewModels.Models.Call;

/// <summary>
/// The <see cref="LocalRecordingParticipantRequestState"/> enum provides values that represent the state of a local recording status change request for a participant.
/// </summary>
public enum LocalRecordingParticipantRequestState
{
    Idle,
    StartRequested,
    StopRequested
}
