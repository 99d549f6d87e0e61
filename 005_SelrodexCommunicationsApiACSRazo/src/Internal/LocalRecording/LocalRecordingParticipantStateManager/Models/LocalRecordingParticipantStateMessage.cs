namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.LocalRecording.LocalRecordingParticipantStateManager.Models
{
    /// <summary>
    /// This struct requests the LocalRecordingParticipantState of the other participants on behalf of the Participant specified by <see cref="ParticipantId"/>.
    /// </summary>
    internal readonly record struct LocalRecordingParticipantStateRequestMessage(string ParticipantId);
}
