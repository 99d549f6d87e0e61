/*
 * Maps LicenseKey and LicenseKeyDM in both directions. Each direction hands the entire conversion
 * to a custom type converter instead of mapping member by member.
 */
using AutoMapper;
using Selrodex.UnifiedClient.ViewModels.Models.Licenses;
using Svcm = Selrodex.UnifiedClient.Services.Models;

namespace Selrodex.UnifiedClient.ViewModels
{
    public class LicenseProfile : Profile
    {
        public LicenseProfile()
        {
            CreateMap<Svcm.LicenseKey, LicenseKeyDM>()
                .ConvertUsing(new LicenseKeyTypeConverter());
            CreateMap<LicenseKeyDM, Svcm.LicenseKey>()
                .ConvertUsing(new LicenseKeyDMTypeConverter());
        }
    }
}
