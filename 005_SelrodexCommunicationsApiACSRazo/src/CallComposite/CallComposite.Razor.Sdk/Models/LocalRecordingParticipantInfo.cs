/*
 * Immutable struct record pairing a participant id with a local-recording request state and four
 * boolean flags.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    public readonly record struct LocalRecordingParticipantInfo
        (string ParticipantId,
        LocalRecordingParticipantRequestState RequestState,
        bool IsActive,
        bool IsLocalAudio,
        bool IsRemoteAudio,
        bool IsScreenShare);
}
