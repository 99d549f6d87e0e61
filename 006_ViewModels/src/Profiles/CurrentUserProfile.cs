/*
 * Registers AutoMapper maps between service-layer group models and their view models. Entra groups
 * map both ways by name. Group to GroupDM skips three settings members, which keep the
 * destination's defaults. Both group maps skip source properties that have no accessible setter.
 */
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
                .ForMember(d => d.HomePageCustomizationSettings, o => o.Ignore())
                .ForMember(d => d.CustomMessagesSettings, o => o.Ignore())
                .ForMember(d => d.SelectedIdaDocumentSources, o => o.Ignore())
                .IgnoreAllSourcePropertiesWithAnInaccessibleSetter();

            CreateMap<GroupDM, Group>()
                .IgnoreAllSourcePropertiesWithAnInaccessibleSetter();
        }
    }
}
