/*
 * Registers two-way AutoMapper maps between the nested index-status model and its view model. Each
 * direction skips source properties whose setters are not accessible.
 */
using AutoMapper;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels
{
    public class IdaDocumentSourceSettingsProfile : Profile
    {
        public IdaDocumentSourceSettingsProfile()
        {
            CreateMap<IdaDocumentSourceIndexStatus.IndexStatus, IdaDocumentSourceIndexStatusDM>()
                .IgnoreAllSourcePropertiesWithAnInaccessibleSetter();

            CreateMap<IdaDocumentSourceIndexStatusDM, IdaDocumentSourceIndexStatus.IndexStatus>()
                .IgnoreAllSourcePropertiesWithAnInaccessibleSetter();
        }
    }
}
