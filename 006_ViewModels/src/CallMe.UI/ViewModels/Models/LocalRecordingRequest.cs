/*
 * Defines the view-side recording request and an AutoMapper profile that maps it to and from the
 * service model of the same name, matching properties by name.
 */
using AutoMapper;
using Selrodex.UnifiedClient.Services.Models.Call;

namespace Selrodex.UnifiedClient.ViewModels.Models
{
    public readonly record struct LocalRecordingRequest(string RequesterId, LocalRecordingRequestType RequestType, bool LocalAudio = false, bool RemoteAudio = false, bool ScreenShare = false);

    class LocalRecordingRequestMapping : Profile
    {
        public LocalRecordingRequestMapping()
        {
            CreateMap<Services.Models.Call.LocalRecordingRequest, LocalRecordingRequest>().ReverseMap();
        }
    }
}
