/*
 * Defines a participant's control-enabled state and an AutoMapper profile that converts it, and
 * its request-state enum, between the RazorLib types and these local ones.
 */
using RazorLib = Selrodex.CommunicationsApi.ACS.RazorLib;

namespace Selrodex.UnifiedClient.Services.Models.Call;

public readonly record struct ParticipantControlEnabledState(string ParticipantId, ParticipantControlEnabledRequestState RequestState, bool IsEnabled, bool IsSupported);

public class RemoteParticipantControlModelsProfile : AutoMapper.Profile
{
    public RemoteParticipantControlModelsProfile()
    {
        // ReverseMap also registers the RazorLib-bound direction for each pair.
        CreateMap<RazorLib.ParticipantControlEnabledRequestState, Call.ParticipantControlEnabledRequestState>()
            .ReverseMap();

        CreateMap<RazorLib.ParticipantControlEnabledState, Call.ParticipantControlEnabledState>()
            .ReverseMap();
    }
}
