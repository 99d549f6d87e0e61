/*
 * Registers AutoMapper maps from the service-layer knowledge collection models to their DM view
 * types. The metadata types also map back from DM to the service type. The base KnowledgeItem map
 * uses IncludeAllDerived, so the derived item maps inherit its setting that ignores Location. The
 * image map then maps Location from the source again. All other members are matched by name.
 */
using AutoMapper;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.ViewModels.Models.KnowledgeCollection;

namespace Selrodex.UnifiedClient.ViewModels 
{
    public class KnowledgeCollectionProfile : Profile 
    {
        public KnowledgeCollectionProfile() 
        {
            // KnowledgeCollectionDM's computed members, such as Images and LastUpdatedText, have
            // no setter. They are skipped instead of being treated as destination members to fill.
            CreateMap<Services.Models.KnowledgeCollection.KnowledgeCollection, KnowledgeCollectionDM>()
                .IgnoreAllPropertiesWithAnInaccessibleSetter();
            
            CreateMap<KnowledgeItem, KnowledgeItemDM>()
                .IncludeAllDerived()
                .ForMember(d => d.Location, o => o.Ignore());

            CreateMap<ImageKnowledgeItem, ImageKnowledgeItemDM>().ForMember(d => d.Location, o => o.MapFrom(s => s.Location));
            // Ignored members keep the DM's construction default: the thumbnail Url stays empty
            // and the call Duration stays TimeSpan.Zero.
            CreateMap<KnowledgeItemThumbnail, KnowledgeItemThumbnailDM>().ForMember(d => d.Url, o => o.Ignore());
            CreateMap<CallKnowledgeItem, CallKnowledgeItemDM>().ForMember(d => d.Duration, o => o.Ignore());
            CreateMap<MeetingKnowledgeItem, MeetingKnowledgeItemDM>();
            CreateMap<KnowledgeIntegration, KnowledgeIntegrationDM>();
            CreateMap<CallDetailsParticipant, CallDetailsParticipantDM>();
            CreateMap<CallDetails, CallDetailsDM>();
            CreateMap<KCItemResult, KCItemResultDM>();
            CreateMap<EndOfCallNotesResult, EndOfCallNotesResultDM>();
            CreateMap<CallRecordingKnowledgeItem, CallRecordingKnowledgeItemDM>();
            CreateMap<KnowledgeItemThumbnailState, KnowledgeItemThumbnailStateDM>();
            CreateMap<VideoRecordingKnowledgeItem, VideoRecordingKnowledgeItemDM>();
            CreateMap< FileKnowledgeItem, FileKnowledgeItemDM>();
            CreateMap<ManagedMetadataCategory, ManagedMetadataCategoryDM>().ReverseMap();
            CreateMap<ManagedMetadataCategoryValue, ManagedMetadataCategoryValueDM>().ReverseMap();
            CreateMap<UpdateMetadataCategoryValuesArgs, UpdateMetadataCategoryValuesArgsDM>().ReverseMap();
            CreateMap<ManagedMetadataTag, ManagedMetadataTagDM>().ReverseMap();
            CreateMap<UpdateMetadataTagsArgs, UpdateMetadataTagsArgsDM>().ReverseMap();
            CreateMap<ManagedMetadataAcceptedCategoryValueTypes, ManagedMetadataAcceptedCategoryValueTypesDM>().ReverseMap();
        }
    }
}
