/*
 * Defines a service-side copy of the RazorLib spotlighted participant, with an AutoMapper profile
 * that maps between the two in both directions.
 */
using AutoMapper;
using Selrodex.CommunicationsApi.ACS.RazorLib;

namespace Selrodex.UnifiedClient.Services.Models.Call;

public record SpotlightedParticipant(string Id, int Order)
{
}

public class SpotlightModelsProfile : Profile
{
    public SpotlightModelsProfile()
    {
        this.CreateMap<Selrodex.CommunicationsApi.ACS.RazorLib.SpotlightedParticipant, SpotlightedParticipant>()
            .ReverseMap();
    }
}
