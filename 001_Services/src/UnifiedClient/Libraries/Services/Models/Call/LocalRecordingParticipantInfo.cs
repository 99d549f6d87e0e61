/*
 * Per-participant state for local recording: the participant's request state, whether recording is
 * active, and which sources apply (local audio, remote audio or screen share). An AutoMapper
 * profile converts it to and from the communications library's type of the same name.
 */
using AutoMapper;

namespace Selrodex.UnifiedClient.Services.Models.Call;

public readonly record struct LocalRecordingParticipantInfo(
    string ParticipantId,
    LocalRecordingParticipantRequestState RequestState,
    bool IsActive,
    bool IsLocalAudio,
    bool IsRemoteAudio,
    bool IsScreenShare);

internal class LocalRecordingParticipantInfoMapping : Profile
{
    public LocalRecordingParticipantInfoMapping()
    {
        // Fields copy across by matching member names, and ReverseMap adds the opposite direction.
        CreateMap<Selrodex.CommunicationsApi.ACS.RazorLib.LocalRecordingParticipantInfo, LocalRecordingParticipantInfo>()
            .ReverseMap();
    }
}
