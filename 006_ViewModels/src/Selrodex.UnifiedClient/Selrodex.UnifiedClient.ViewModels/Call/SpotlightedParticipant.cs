/*
 * Defines the view-side spotlighted participant and an AutoMapper profile that converts it to and
 * from the service model.
 */
using AutoMapper;
using Selrodex.UnifiedClient.Services.Models.Call;

namespace Selrodex.UnifiedClient.ViewModels.Call;

public record SpotlightedParticipant(string Id, int Order);

public class SpotlightModelsProfile : Profile
{
    public SpotlightModelsProfile()
    {
        CreateMap<Services.Models.Call.SpotlightedParticipant, SpotlightedParticipant>()
            .ReverseMap();
    }
}
