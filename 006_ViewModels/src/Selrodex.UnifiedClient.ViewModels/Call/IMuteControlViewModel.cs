/*
 * Mute commands: parameterless mute and unmute for the local participant, plus variants taking a
 * string for a remote participant.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility;

namespace Selrodex.UnifiedClient.ViewModels.Call
{
    public interface IMuteControlViewModel
    {
        IAsyncRelayCommand MuteCommand { get; }
        IAsyncRelayCommand UnmuteCommand { get; }
        IAsyncRelayCommand<string> MuteRemoteParticipantCommand { get; }
        IAsyncRelayCommand<string> UnmuteRemoteParticipantCommand { get; }
    }
}
