namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.LocalRecording.LocalRecordingParticipantStateManager.Models
{
    /// <summary>
    /// This struct communicates the LocalRecordingParticipantState for the Participant specified by <see cref="ParticipantId"/>.
    /// </summary>
    internal readonly record struct LocalRecordingParticipantStateUpdateMessage(string ParticipantId, LocalRecordingParticipantInfo LocalRecordingParticipantInfo);
}
