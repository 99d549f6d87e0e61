/*
 * Tracks whether a participant has a pending start or stop request.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public enum LocalRecordingParticipantRequestState
{
    Idle,
    StartRequested,
    StopRequested,
}
