/*
 * Provides commands to mute and unmute the local user and individual remote participants through
 * the call service. Each command has a guard that first requires an active, non-disconnected call
 * with a call ID and then checks the relevant mute state. The constructor registers one handler
 * for changes to every service property those guards read. That handler refreshes all four
 * commands, so enabled states are re-evaluated whenever call, participant, microphone or
 * capability data changes. The remote commands take the user ID as their parameter, and their
 * guards receive the same ID.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Utility.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.ViewModels.Call;

/// <summary>
/// Represents the view model for the mute control capability.
/// </summary>
public partial class MuteControlViewModel : ViewModelBase, IMuteControlViewModel
{
    private readonly ICallService _callService;

    public MuteControlViewModel(ICallService callService)
    {
        _callService = callService;
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.IsCallActive), CommandsNotifyCanExecuteChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.CallState), CommandsNotifyCanExecuteChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.ActiveCallInfo), CommandsNotifyCanExecuteChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.IsMuted), CommandsNotifyCanExecuteChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.RemoteParticipantInfos), CommandsNotifyCanExecuteChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.MicrophoneEnabledStates), CommandsNotifyCanExecuteChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.ParticipantControlCapabilities), CommandsNotifyCanExecuteChanged);
    }

    [RelayCommand(CanExecute = nameof(CanMute))]
    public async Task MuteAsync()
    {
        await _callService.MuteAsync();
    }

    [RelayCommand(CanExecute = nameof(CanUnmute))]
    public async Task UnmuteAsync()
    {
        await _callService.UnmuteAsync();
    }

    [RelayCommand(CanExecute = nameof(CanMuteRemoteParticipant))]
    public async Task MuteRemoteParticipantAsync(string userId)
    {
        await _callService.MuteRemoteParticipantAsync(userId);
    }

    [RelayCommand(CanExecute = nameof(CanUnmuteRemoteParticipant))]
    public async Task UnmuteRemoteParticipantAsync(string userId)
    {
        await _callService.UnmuteRemoteParticipantAsync(userId);
    }

    private bool CanPerformCallOperation()
    {
        return _callService.IsCallActive && _callService.CallState != Services.Models.Call.CallState.Disconnected && !string.IsNullOrEmpty(_callService.ActiveCallInfo.CallId);
    }

    private bool CanMute()
    {
        // CanMute and CanUnmute differ only on IsMuted, so during a usable call exactly one of
        // them is enabled.
        return CanPerformCallOperation() && !_callService.IsMuted;
    }

    private bool CanUnmute()
    {
        return CanPerformCallOperation() && _callService.IsMuted;
    }

    private bool CanMuteRemoteParticipant(string userId)
    {
        // A user ID not in the participant list gives null, which disables muting that user.
        RemoteParticipantInfo participant = _callService.RemoteParticipantInfos.FirstOrDefault(p => p.UserId == userId);
        return CanPerformCallOperation()
               && participant is not null
               && !participant.IsMuted;
    }

    private bool CanUnmuteRemoteParticipant(string userId)
    {
        // Unmuting a remote user needs the microphone control capability enabled for that user and
        // a microphone state entry for the same ID that is disabled with request state Idle. For
        // example, a disabled microphone whose request state is not Idle keeps the command off
        // until the state returns to Idle.
        return CanPerformCallOperation()
               && ParticipantHasCapabilityEnabled(ParticipantControlCapabilityType.MicrophoneControl, userId)
               && _callService.MicrophoneEnabledStates.Any(p => p.ParticipantId == userId && !p.IsEnabled && p.RequestState == ParticipantControlEnabledRequestState.Idle);
    }

    private bool ParticipantHasCapabilityEnabled(ParticipantControlCapabilityType capabilityType, string userId)
    {
        // Defaults to false, and stays false when the user has no capability entry, the capability
        // is absent or has no value, or the lookup throws, since the catch block discards any
        // exception.
        bool hasCapabilityEnabled = false;

        try
        {
            // Get ParticipantControlCapabilities from service, verify
            List<ParticipantControlCapabilities> temp = _callService.ParticipantControlCapabilities;
            // FindIndex returns -1 when no entry has this participant ID, which the check below
            // skips.
            int index = temp.FindIndex(x => x.ParticipantId == userId);
            if (index >= 0)
            {
                ParticipantControlCapabilities capabilities = temp[index];
                if (capabilities.TryGetCapability(capabilityType, out ParticipantControlCapability? capability) && capability.HasValue)
                {
                    hasCapabilityEnabled = capability.Value.Enabled;
                }
            }
        }
        catch
        {
        }

        return hasCapabilityEnabled;
    }

    /// <summary>
    /// Refreshes all four commands whatever property changed, since each guard reads several of the
    /// watched properties.
    /// </summary>
    private void CommandsNotifyCanExecuteChanged()
    {
        MuteCommand.NotifyCanExecuteChanged();
        UnmuteCommand.NotifyCanExecuteChanged();
        MuteRemoteParticipantCommand.NotifyCanExecuteChanged();
        UnmuteRemoteParticipantCommand.NotifyCanExecuteChanged();
    }
}
