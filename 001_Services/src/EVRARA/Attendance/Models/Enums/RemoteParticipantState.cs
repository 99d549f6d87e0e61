/*
 * Registers an AutoMapper enum conversion from the RazorLib remote participant state to the local
 * one. Most members map to the local member of the same name. Hold and EarlyMedia are the
 * exceptions: both become Connecting.
 */
using AutoMapper;
using AutoMapper.Extensions.EnumMapping;
using RazorLib = Selrodex.CommunicationsApi.ACS.RazorLib;

namespace Selrodex.UnifiedClient.Services.Models.Call;

internal class RemoteParticipantStateMapping : Profile
{
    public RemoteParticipantStateMapping()
    {
        // Only the RazorLib-to-local direction is registered, because there is no ReverseMap here.
        CreateMap<RazorLib.RemoteParticipantState, Models.Call.RemoteParticipantState>()
        .ConvertUsingEnumMapping(opt => opt
            .MapValue(RazorLib.RemoteParticipantState.Idle, RemoteParticipantState.Idle)
            .MapValue(RazorLib.RemoteParticipantState.Connecting, RemoteParticipantState.Connecting)
            .MapValue(RazorLib.RemoteParticipantState.Ringing, RemoteParticipantState.Ringing)
            .MapValue(RazorLib.RemoteParticipantState.Connected, RemoteParticipantState.Connected)
            .MapValue(RazorLib.RemoteParticipantState.Hold, RemoteParticipantState.Connecting)
            .MapValue(RazorLib.RemoteParticipantState.InLobby, RemoteParticipantState.InLobby)
            .MapValue(RazorLib.RemoteParticipantState.EarlyMedia, RemoteParticipantState.Connecting)
            .MapValue(RazorLib.RemoteParticipantState.Disconnected, RemoteParticipantState.Disconnected));
    }
}
