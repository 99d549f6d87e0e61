using AutoMapper;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.ViewModels.Models.KnowledgeCollection;

namespace Selrodex.UnifiedClient.ViewModels 
{
    public class KnowledgeCollectionProfile : Profile 
    {
        public KnowledgeCollectionProfile() 
        {
            CreateMap<Services.Models.KnowledgeCollection.KnowledgeCollection, KnowledgeCollectionDM>()
                .IgnoreAllPropertiesWithAnInaccessibleSetter();
            
            CreateMap<KnowledgeItem, KnowledgeItemDM>()
                .IncludeAllDerived();

            CreateMap<ImageKnowledgeItem, ImageKnowledgeItemDM>();
            CreateMap<KnowledgeItemThumbnail, KnowledgeItemThumbnailDM>();
            CreateMap<CallKnowledgeItem, CallKnowledgeItemDM>();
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
