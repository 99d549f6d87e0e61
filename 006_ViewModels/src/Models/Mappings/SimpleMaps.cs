/*
 * Registers one-way AutoMapper maps from service models to DM types, plus one map from a DM
 * division request to the service model.
 */
using AutoMapper;
using Selrodex.UnifiedClient.Services.Models.Contacts;
using Selrodex.UnifiedClient.Services.Models.Content;
using Selrodex.UnifiedClient.Services.Models.Email;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Services.Models.Search;
using Selrodex.UnifiedClient.ViewModels.Models.ComputerVision;
using Selrodex.UnifiedClient.Services.Models.AI.ComputerVision;
using Selrodex.UnifiedClient.Services.Models;

namespace Selrodex.UnifiedClient.ViewModels.Models;

internal class SimpleMaps : Profile
{
    public SimpleMaps()
    {
        CreateMap<Contact, ContactDM>();
        // Contacts is ignored, so the mapped group keeps its DM default for that list.
        CreateMap<ContactGroup, ContactGroupDM>().ForMember(d => d.Contacts, o => o.Ignore());
        CreateMap<DoclinkResult, DoclinkResultDM>();
        CreateMap<ContentHighlights, ContentHighlightsDM>();
        CreateMap<ContentSearchResult, ContentSearchResultDM>();
        CreateMap<EmailSearchResult, EmailSearchResultDM>();
        CreateMap<KnowledgeCollectionSearchResult, KnowledgeCollectionSearchResultDM>();
        CreateMap<CVProperty, CVPropertyDM>();
        CreateMap<CVAnalysis, CVAnalysisDM>();
        // EntraGroups is likewise ignored and keeps the DM default.
        CreateMap<Division, DivisionDM>().ForMember(d => d.EntraGroups, o => o.Ignore());
       
        // Runs from DM to service, the opposite direction to the maps above.
        CreateMap<DivisionRequestDM, DivisionRequest>();
    }

}
