/*
 * Registers AutoMapper maps both ways between service meeting types and their DM types.
 */
using AutoMapper;
using Selrodex.UnifiedClient.Services.Models.Meetings;

namespace Selrodex.UnifiedClient.ViewModels.Models;

public class MeetingProfile : Profile
{
    public MeetingProfile()
    {
        CreateMap<Meeting, MeetingDM>()
            .ReverseMap();
        CreateMap<MeetingGuestsAllowed, MeetingGuestsAllowedDM>()
            .ReverseMap();
    }
}
