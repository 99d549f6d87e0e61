/*
 * Registers two-way AutoMapper maps for feedback search results, their voting data and their
 * document types. All three rely on members with matching names.
 */
using AutoMapper;
using Selrodex.UnifiedClient.Services.Models.CognitiveSearch;
using Selrodex.UnifiedClient.Services.Models.Ida;

namespace Selrodex.UnifiedClient.ViewModels
{
    public class IdaFeedbackSearchResultProfile : Profile
    {
        public IdaFeedbackSearchResultProfile()
        {
            CreateMap<IdaFeedbackSearchResultDM, IdaFeedbackSearchResult>()
                .ReverseMap();

            CreateMap<VotingDM, Voting>()
                .ReverseMap();

            CreateMap<DocumentTypeDM, DocumentType>()
                .ReverseMap();
        }
    }
}
