/*
 * Picks one of four flashlight commands on the injected view model from two flags.
 * IsFlashlightEnabled chooses stop or start, and IsLocal chooses the local command (argument null)
 * or the remote one (argument ParticipantId). ToggleFlashlightAsync runs the chosen command and
 * GetButtonDisabled checks CanExecute on that same command, so for any flag pair the two act on
 * one command. The flags are parameters read when each method is called, so the parent must keep
 * them current.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;
public partial class FlashlightMenuItem : NowComponent, IDisposable {
    private const string FlashlightOffIcon = "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><g><polygon points=\"18,5 18,2 6,2 6,3.17 7.83,5\"/><polygon points=\"16,11 18,8 18,7 9.83,7 16,13.17\"/><path d=\"M2.81,2.81L1.39,4.22L8,10.83V22h8v-3.17l3.78,3.78l1.41-1.41L2.81,2.81z\"/></g></g>";

    private const string FlashlightOnIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><g><path d=\"M6,14l3,3v5h6v-5l3-3V9H6V14z M11,2h2v3h-2V2z M3.5,5.88l1.41-1.41l2.12,2.12L5.62,8L3.5,5.88z M16.96,6.59l2.12-2.12 l1.41,1.41L18.38,8L16.96,6.59z\"/></g></g></g>";

    [Parameter, EditorRequired]
    public bool IsLocal { get; set; }

    [Parameter, EditorRequired]
    public bool IsFlashlightEnabled { get; set; }

    [Parameter, EditorRequired]
    public string ParticipantId { get; set; } = string.Empty;

    /// <summary>
    /// Source of all eight command calls below; nothing here tests it for null before use.
    /// </summary>
    [Inject]
    private IFlashlightViewModel _flashlightViewModel { get; set; } = default!;

    /// <summary>
    /// Passes disposal to the base component and releases nothing of its own.
    /// </summary>
    public void Dispose() {
        base.Dispose();
    }

    /// <summary>
    /// Example: IsFlashlightEnabled true and IsLocal false awaits
    /// StopRemoteParticipantFlashlightCommand with ParticipantId.
    /// </summary>
    private async Task ToggleFlashlightAsync() {
        if (IsFlashlightEnabled) {
            if (IsLocal)
                await StopFlashlightAsync();
            else
                await StopRemoteParticipantFlashlightAsync();
        }
        else {
            if (IsLocal)
                await StartFlashlightAsync();
            else
                await StartRemoteParticipantFlashlightAsync();
        }
    }

    /// <summary>
    /// Returns the negation of CanExecute for the command a toggle would run at this moment, so
    /// this method and ToggleFlashlightAsync must branch the same way.
    /// </summary>
    private bool GetButtonDisabled() {
        if (IsFlashlightEnabled) {
            if (IsLocal)
                return !CanStopFlashlight();
            else
                return !CanStopRemoteParticipantFlashlight();
        }
        else {
            if (IsLocal)
                return !CanStartFlashlight();
            else
                return !CanStartRemoteParticipantFlashlight();
        }
    }

    /// <summary>
    /// Local commands take null as their argument. Remote commands take ParticipantId, which is an
    /// empty string when the parent supplies no value.
    /// </summary>
    private async Task StartFlashlightAsync() =>  await _flashlightViewModel.StartFlashlightCommand.ExecuteAsync(null);

    private async Task StopFlashlightAsync() => await _flashlightViewModel.StopFlashlightCommand.ExecuteAsync(null);

    private async Task StartRemoteParticipantFlashlightAsync() =>  await _flashlightViewModel.StartRemoteParticipantFlashlightCommand.ExecuteAsync(ParticipantId);

    private async Task StopRemoteParticipantFlashlightAsync() => await _flashlightViewModel.StopRemoteParticipantFlashlightCommand.ExecuteAsync(ParticipantId);

    private bool CanStartFlashlight() => _flashlightViewModel.StartFlashlightCommand.CanExecute(null);

    private bool CanStopFlashlight() => _flashlightViewModel.StopFlashlightCommand.CanExecute(null);

    private bool CanStartRemoteParticipantFlashlight() => _flashlightViewModel.StartRemoteParticipantFlashlightCommand.CanExecute(ParticipantId);

    private bool CanStopRemoteParticipantFlashlight() => _flashlightViewModel.StopRemoteParticipantFlashlightCommand.CanExecute(ParticipantId);
}
