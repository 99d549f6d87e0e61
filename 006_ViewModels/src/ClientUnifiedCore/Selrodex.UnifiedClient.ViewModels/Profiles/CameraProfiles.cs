/*
 * AutoMapper profile mapping camera info both ways between the service JSCameraInfo and
 * JSCameraInfoDM; the reverse map ignores Facing, Width and Height, which the view model lacks.
 */
using AutoMapper;
using CameraDM = Selrodex.UnifiedClient.Services.Models.Camera.JSCameraInfo;

namespace Selrodex.UnifiedClient.ViewModels;
public class CameraProfile : Profile
{
    public CameraProfile()
    {
        CreateMap<CameraDM, JSCameraInfoDM>();
        CreateMap<JSCameraInfoDM, CameraDM>().ForMember(d => d.Facing, o => o.Ignore()).ForMember(d => d.Width, o => o.Ignore()).ForMember(d => d.Height, o => o.Ignore());
    }
}
