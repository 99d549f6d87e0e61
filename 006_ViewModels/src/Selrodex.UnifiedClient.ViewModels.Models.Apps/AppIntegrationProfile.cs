using AutoMapper;
using Selrodex.UnifiedClient.Services.Models.Apps;

namespace Selrodex.UnifiedClient.ViewModels.Models.Apps;

public class AppIntegrationProfile : Profile
{
    public AppIntegrationProfile()
    {
        CreateMap<AppIntegration, AppIntegrationDM>();
        CreateMap<AppIntegration.ApplicationDetails, AppIntegrationDM.ApplicationDetailsDM>();
        CreateMap<AppIntegration.ApplicationAction, AppIntegrationDM.ApplicationActionDM>();
    }
}
