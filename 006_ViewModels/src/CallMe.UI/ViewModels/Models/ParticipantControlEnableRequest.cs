/*
 * Defines the view-side participant control request and an AutoMapper profile converting it both
 * ways with the service-layer type.
 */
using AutoMapper;

namespace Selrodex.UnifiedClient.ViewModels.Models
{
    public readonly record struct ParticipantControlEnableRequest(string RequesterId, bool Enable);

    class ParticipantControlEnableRequestMapping :Profile
    {
        public ParticipantControlEnableRequestMapping()
        {
            CreateMap<Services.Models.Call.ParticipantControlEnableRequest, ParticipantControlEnableRequest>().ReverseMap();
        }
    }
}
