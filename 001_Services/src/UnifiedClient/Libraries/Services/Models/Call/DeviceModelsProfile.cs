/*
 * AutoMapper profile that converts audio and video device descriptions between the communications
 * library's types and this namespace's records, in both directions. Members map by matching names.
 */
using AutoMapper;

namespace Selrodex.UnifiedClient.Services.Models.Call;

public class DeviceModelsProfile : Profile
{
    public DeviceModelsProfile()
    {
        CreateMap<Selrodex.CommunicationsApi.ACS.RazorLib.AudioDeviceInfo, AudioDeviceInfo>()
            .ReverseMap();
        CreateMap<Selrodex.CommunicationsApi.ACS.RazorLib.VideoDeviceInfo, VideoDeviceInfo>()
            .ForMember(d => d.Facing, o => o.Ignore())
            .ReverseMap();
    }
}
