using AutoMapper;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels
{
    public class GroupProfile : Profile
    {
        public GroupProfile()
        {
            CreateMap<EntraGroup, EntraGroupDM>().ReverseMap();

            CreateMap<Group, GroupDM>()
                .IgnoreAllSourcePropertiesWithAnInaccessibleSetter();

            CreateMap<GroupDM, Group>()
                .IgnoreAllSourcePropertiesWithAnInaccessibleSetter();
        }
    }
}
