/*
 * Registers two-way AutoMapper maps between the service-layer and view-model device records.
 */
using AutoMapper;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.ViewModels.Call;

namespace Selrodex.UnifiedClient.ViewModels.Call;
public class DeviceModelsProfile : Profile
{
    public DeviceModelsProfile()
    {
        // Fully qualified, because the bare name refers to the view-model type.
        CreateMap<Selrodex.UnifiedClient.Services.Models.Call.AudioDeviceInfo, AudioDeviceInfo>().ReverseMap();
        CreateMap<Selrodex.UnifiedClient.Services.Models.Call.VideoDeviceInfo, VideoDeviceInfo>().ReverseMap();
    }
}
