/*
 * Holds a view-model snapshot of a local recording participant's state, and an AutoMapper profile
 * that fills it from the service-layer type of the same name.
 */
using System.Numerics;
using AutoMapper;
using Selrodex.UnifiedClient.Services.Models.Call;

namespace Selrodex.UnifiedClient.ViewModels.Models.Call
{
    public readonly record struct LocalRecordingParticipantInfo(string ParticipantId, LocalRecordingParticipantRequestState RequestState, bool IsActive, bool IsLocalAudio, bool IsRemoteAudio, bool IsScreenShare);

    class LocalRecordingParticipantInfoMapping : Profile
    {
        /// <summary>
        /// The record has no setters, so AutoMapper fills it through its constructor parameters,
        /// matched by name to the source members.
        /// </summary>
        public LocalRecordingParticipantInfoMapping() => CreateMap<Selrodex.UnifiedClient.Services.Models.Call.LocalRecordingParticipantInfo, LocalRecordingParticipantInfo>();
    }
}
