/*
 * Exposes a command that starts or stops sharing the local screen through the call service. The
 * constructor links the sharing and support flags to the service with the Bind extension and
 * registers one handler for changes to call state, active call info and the active flag. That
 * handler recomputes IsCallActive and refreshes the command, so the command is enabled only while
 * sharing is supported and a usable call exists.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Extensions;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.ViewModels.Call;

/// <summary>
/// Represents the view model for local screen sharing capability.
/// </summary>
public partial class LocalScreenShareViewModel : ViewModelBase, ILocalScreenShareViewModel
{
    private readonly ICallService _callService;

    public LocalScreenShareViewModel(ICallService callService)
    {
        _callService = callService;
        this.Bind(vm => vm.IsScreenSharingOn, _callService, s => s.IsScreenSharingOn, BindingMode.OneWayToSource);
        this.Bind(vm => vm.IsScreenShareSupported, _callService, s => s.IsScreenShareSupported, BindingMode.OneWayToSource);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.CallState), HandleCallStateChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.ActiveCallInfo), HandleCallStateChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.IsCallActive), HandleCallStateChanged);
        // Run the handler once so a call already in progress at construction is reflected before
        // any change callback fires.
        HandleCallStateChanged();
    }

    [ObservableProperty]
    private bool _isCallActive;

    [ObservableProperty]
    private bool _isScreenSharingOn;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ToggleLocalScreenShareCommand))]
    private bool _isScreenShareSupported;

    [RelayCommand(CanExecute = nameof(CanToggleLocalScreenShare))]
    public async Task ToggleLocalScreenShareAsync()
    {
        // The current sharing flag decides the direction, so the same command both starts and
        // stops sharing.
        if (IsScreenSharingOn)
        {
            await _callService.StopLocalScreenSharingAsync();
        }
        else
        {
            await _callService.StartLocalScreenSharingAsync();
        }
    }

    private bool CanToggleLocalScreenShare()
    {
        return IsScreenShareSupported && IsCallActive;
    }

    private void HandleCallStateChanged()
    {
        // A call counts only when the service reports it active, its state is not Disconnected and
        // its call ID is not blank, so an ID of only spaces counts as none. IsCallActive has no
        // NotifyCanExecuteChangedFor attribute, so the next line refreshes the command by hand.
        IsCallActive = _callService.IsCallActive && _callService.CallState != Services.Models.Call.CallState.Disconnected && !string.IsNullOrWhiteSpace(_callService.ActiveCallInfo.CallId);
        ToggleLocalScreenShareCommand.NotifyCanExecuteChanged();
    }
}
