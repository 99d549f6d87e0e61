/*
 * Exposes an add-participant command that hands the callee ids to the call service, enabled only
 * while the service reports a live, connected call that has an id.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.ViewModels.Models.Call;

namespace Selrodex.UnifiedClient.ViewModels.Call;

public partial class AddParticipantViewModel : ObservableObject, IAddParticipantViewModel
{
    private readonly ICallService _callService;

    public AddParticipantViewModel(ICallService callService)
    {
        _callService = callService;
    }

    [RelayCommand(CanExecute = nameof(CanAddParticipant))]
    public Task AddParticipantAsync(AddParticipantParameters parameters)
    {
        _callService.AddParticipantsAsync(parameters.CalleeIds);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The parameters argument is never read, so enablement depends only on the service's call
    /// state.
    /// </summary>
    private bool CanAddParticipant(AddParticipantParameters parameters) =>
        _callService.IsCallActive &&
        _callService.CallState != Services.Models.Call.CallState.Disconnected &&
        !String.IsNullOrEmpty(_callService.ActiveCallInfo.CallId);
}
