/*
 * An AutoMapper profile that converts the ACS library's call state enum into the client's coarser
 * CallState enum through explicit value pairs. Several library states fold into one client state,
 * so the mapping is one-way and cannot be reversed without losing detail.
 */
using AutoMapper;
using AutoMapper.Extensions.EnumMapping;
using Selrodex.CommunicationsApi.ACS.RazorLib;

namespace Selrodex.UnifiedClient.Services.Models.Call
{
    internal class CallStateMapping : Profile
    {
        public CallStateMapping()
        {
            CreateMap<Selrodex.CommunicationsApi.ACS.RazorLib.CallState, CallState>()
                .ConvertUsingEnumMapping(opt =>
                {
                    // None is treated as no call, so it lands on Disconnected alongside the real
                    // Disconnected value.
                    opt.MapValue(CommunicationsApi.ACS.RazorLib.CallState.None, CallState.Disconnected);

                    // Early media and both hold states all report as Connecting, so client code
                    // sees hold as "not yet connected" rather than as a distinct state.
                    opt.MapValue(CommunicationsApi.ACS.RazorLib.CallState.Connecting, CallState.Connecting);
                    opt.MapValue(CommunicationsApi.ACS.RazorLib.CallState.EarlyMedia, CallState.Connecting);
                    opt.MapValue(CommunicationsApi.ACS.RazorLib.CallState.RemoteHold, CallState.Connecting);
                    opt.MapValue(CommunicationsApi.ACS.RazorLib.CallState.LocalHold, CallState.Connecting);

                    // Ringing and InLobby keep their own client states because they need distinct
                    // handling from Connecting.
                    opt.MapValue(CommunicationsApi.ACS.RazorLib.CallState.Ringing, CallState.Ringing);
                    opt.MapValue(CommunicationsApi.ACS.RazorLib.CallState.InLobby, CallState.InLobby);

                    opt.MapValue(CommunicationsApi.ACS.RazorLib.CallState.Connected, CallState.Connected);
                    opt.MapValue(CommunicationsApi.ACS.RazorLib.CallState.Disconnecting, CallState.Disconnecting);
                    opt.MapValue(CommunicationsApi.ACS.RazorLib.CallState.Disconnected, CallState.Disconnected);
                });
        }
    }
}
