/*
 * Offers a command to mute every remote participant and keeps a flag saying whether all of them
 * are muted, while turning some call service changes into info notifications. Change callbacks
 * registered on the service refresh the command's enabled state and recompute the all-muted flag
 * from the participant list. They also compare the service's active and mute flags with the last
 * values seen here, to spot a call ending or the user being unmuted. A MutedByOthers notification
 * from the service is raised again under the view-model code.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;
using System.Linq;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels.Call;

/// <summary>
/// Represents the view model for the mute all capability.
/// </summary>
public partial class MuteAllViewModel : ViewModelBase<CallNotificationCodeDM>, IMuteAllViewModel
{
    private readonly ICallService _callService;

    /// <summary>
    /// Last seen values of the service flags. Both start false, so a change is reported only after
    /// a callback has first seen a true value.
    /// </summary>
    private bool _isCallActive;
    private bool _isMuted;

    public MuteAllViewModel(ICallService callService)
    {
        _callService = callService;
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.IsCallActive), HandleIsCallActiveChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.CallState), MuteAllRemoteParticipantsCommand.NotifyCanExecuteChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.ActiveCallInfo), MuteAllRemoteParticipantsCommand.NotifyCanExecuteChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.IsMuted), HandleIsMutedChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.RemoteParticipantInfos), HandleParticipantsChanged);
        _callService.NotificationRaised += CallService_NotificationRaised;
    }

    /// <summary>
    /// Gets whether all participants are muted.
    /// </summary>
    [ObservableProperty]
    private bool _isAllRemoteParticipantsMuted;

    /// <summary>
    /// Mutes all remote participants.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanPerformCallOperation))]
    public async Task MuteAllRemoteParticipantsAsync()
    {
        await _callService.MuteAllRemoteParticipantsAsync();
    }

    private void HandleIsCallActiveChanged()
    {
        // Only a true-to-false change raises CallDeactivated; repeated callbacks while inactive
        // raise nothing.
        if (_isCallActive && !_callService.IsCallActive)
        {
            // Just ended.
            NotificationHelper.RaiseInfo(CallNotificationCodeDM.CallDeactivated);
        }

        _isCallActive = _callService.IsCallActive;
        MuteAllRemoteParticipantsCommand.NotifyCanExecuteChanged();
    }

    private void HandleIsMutedChanged()
    {
        // As with the call flag, only a muted-to-unmuted change raises the Unmuted notification.
        if (_isMuted && !_callService.IsMuted)
        {
            NotificationHelper.RaiseInfo(CallNotificationCodeDM.Unmuted);
        }

        _isMuted = _callService.IsMuted;
    }

    private void HandleParticipantsChanged()
    {
        // An empty participant list has no unmuted entry, so it counts as all muted. With
        // participant A muted and B unmuted, Any finds B and the flag becomes false.
        IsAllRemoteParticipantsMuted = !_callService.RemoteParticipantInfos.Any(x => x.IsMuted == false);
    }

    private bool CanPerformCallOperation()
    {
        // Same three conditions as the screen share check, except that any non-empty call ID
        // passes, even one of only spaces.
        return _callService.IsCallActive && _callService.CallState != Services.Models.Call.CallState.Disconnected && !string.IsNullOrEmpty(_callService.ActiveCallInfo.CallId);
    }

    private void CallService_NotificationRaised(NotificationArgs<CallNotificationCode, object> args)
    {
        switch (args.Code)
        {
            case CallNotificationCode.MutedByOthers:
                NotificationHelper.RaiseInfo(CallNotificationCodeDM.MutedByOthers);
                break;
        }
    }
}
