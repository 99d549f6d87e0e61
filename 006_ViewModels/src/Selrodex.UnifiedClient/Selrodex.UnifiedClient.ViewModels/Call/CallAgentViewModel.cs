/*
 * Drives registration and outgoing calls for the local agent by forwarding commands to the call
 * service and mirroring its state. Display name and user id are bound to the service. Service
 * change callbacks either update RegistrationState or re-check the start-call command. Each
 * RegistrationState change re-checks all three commands, so register, unregister and start-call
 * enablement follows the mapped service state.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Models.Call;

namespace Selrodex.UnifiedClient.ViewModels.Call;

public partial class CallAgentViewModel : ObservableObject, ICallAgentViewModel
{
    /// <summary>
    /// Mapped from the service's own registration state type. The three NotifyCanExecuteChangedFor
    /// attributes re-run CanRegister, CanUnregister and CanStartCall whenever it changes.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RegisterCommand))]
    [NotifyCanExecuteChangedFor(nameof(UnregisterCommand))]
    [NotifyCanExecuteChangedFor(nameof(StartCallCommand))]
    private RegistrationState registrationState;
    private readonly ICallService _callService;
    private readonly IMapper _mapper;

    [ObservableProperty] private string displayName = String.Empty;
    [ObservableProperty] private string userId = String.Empty;

    public CallAgentViewModel(ICallService callService, IMapper mapper)
    {
        _callService = callService;
        _mapper = mapper;

        this.Bind(vm => vm.DisplayName, _callService, s => s.DisplayName);
        this.Bind(vm => vm.UserId, _callService, s => s.UserId);

        _callService.RegisterPropertyChangedCallback(nameof(ICallService.RegistrationState), HandleRegistrationStateChanged);
        // Start-call enablement also reads the service's call flags, which this view model does
        // not mirror, so their changes have to trigger the re-check directly.
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.IsCallActive), () => StartCallCommand.NotifyCanExecuteChanged());
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.IsIncomingActive), () => StartCallCommand.NotifyCanExecuteChanged());
    }

    [RelayCommand(CanExecute = nameof(CanRegister))]
    public async Task RegisterAsync(RegisterCredentials credentials) =>
        await _callService.RegisterAsync(credentials.DisplayName, credentials.UserId, credentials.AccessToken);

    [RelayCommand(CanExecute = nameof(CanUnregister))]
    public async Task UnregisterAsync() =>
        await _callService.UnregisterAsync();

    [RelayCommand(CanExecute = nameof(CanStartCall))]
    public async Task StartCallAsync(StartCallParameters parameters) =>
        await _callService.StartCallAsync(parameters.CalleeIds, parameters.WithVideo, null);

    private void HandleRegistrationStateChanged() => this.RegistrationState = _mapper.Map<RegistrationState>(_callService.RegistrationState);

    private bool CanRegister(RegisterCredentials credentials) => RegistrationState == RegistrationState.Unregistered;

    private bool CanUnregister() => RegistrationState == RegistrationState.Registered;

    /// <summary>
    /// Example: registered, no active or incoming call and valid parameters enables the command. A
    /// null parameter, or either call flag being set, disables it.
    /// </summary>
    private bool CanStartCall(StartCallParameters scp) => scp != null && scp.IsValid() && RegistrationState == RegistrationState.Registered && !_callService.IsCallActive && !_callService.IsIncomingActive;


}
