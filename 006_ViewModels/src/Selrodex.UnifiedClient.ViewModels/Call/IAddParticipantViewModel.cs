/*
 * Exposes one async command that adds a participant described by AddParticipantParameters.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels.Models.Call;

namespace Selrodex.UnifiedClient.ViewModels.Call;

public interface IAddParticipantViewModel
{
    IAsyncRelayCommand<AddParticipantParameters> AddParticipantCommand { get; }
}
