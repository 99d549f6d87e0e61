/*
 * Offers start and stop commands for local recording of the current call and passes each one
 * straight to the call service. The constructor registers callbacks on several call service
 * properties, and each callback makes both commands re-check whether they can run. A change to the
 * recording info also copies the active flag into an observable property before that re-check.
 * Both commands use the same shared availability test and differ only on whether recording is
 * already running.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels.Call;

public partial class LocalCallRecordingViewModel : ViewModelBase<CallNotificationCodeDM>, ILocalCallRecordingViewModel
{
    /// <summary>
    /// Copied from LocalCallRecordingInfo only in HandleLocalCallRecordingInfoChanged, so it stays
    /// false until the service first reports a recording info change.
    /// </summary>
    [ObservableProperty] private bool _isLocalRecordingActive;

    private readonly ICallService _callService;

    public LocalCallRecordingViewModel(ICallService callService)
    {
        _callService = callService;

        // Each property that CanPerformLocalCallRecordingOperation reads gets a callback, so the
        // enabled state of the commands follows the call without polling.
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.IsCallActive), CallRecordingCommandsNotifyCanExecuteChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.IsTeamsMeeting), CallRecordingCommandsNotifyCanExecuteChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.LocalCallRecordingInfo), HandleLocalCallRecordingInfoChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.ActiveCallInfo), CallRecordingCommandsNotifyCanExecuteChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.CallState), CallRecordingCommandsNotifyCanExecuteChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.IsLocalRecordingAvailable), CallRecordingCommandsNotifyCanExecuteChanged);
    }

    [RelayCommand(CanExecute = nameof(CanStartRecording))]
    public async Task StartLocalRecordingAsync()
    {
        await _callService.StartLocalRecordingAsync();
    }

    [RelayCommand(CanExecute = nameof(CanStopRecording))]
    public async Task StopLocalRecordingAsync()
    {
        await _callService.StopLocalRecordingAsync();
    }

    /// <summary>
    /// Sets the mirrored flag before the commands re-check, so a bound view sees the new recording
    /// state along with the new button states.
    /// </summary>
    private void HandleLocalCallRecordingInfoChanged()
    {
        IsLocalRecordingActive = _callService.LocalCallRecordingInfo.IsLocalRecordingActive;
        CallRecordingCommandsNotifyCanExecuteChanged();
    }

    private bool CanPerformLocalCallRecordingOperation()
    {
        // A call counts as private when its context is not a KnowledgeCollectionContext or its
        // CollectionId is null, empty or whitespace.
        var isPrivateCall = string.IsNullOrWhiteSpace((_callService.ActiveCallInfo.Context as KnowledgeCollectionContext)?.CollectionId);

        // Every condition must hold. For example, in a Teams meeting, or while a recording request
        // is pending (state not Idle), both start and stop are disabled.
        return _callService.IsCallActive &&
            _callService.IsLocalRecordingAvailable &&
            !_callService.IsTeamsMeeting &&
            _callService.CallState != CallState.Disconnected &&
            !string.IsNullOrWhiteSpace(_callService.ActiveCallInfo.CallId) &&
            !isPrivateCall &&
            _callService.LocalCallRecordingInfo.RecordingRequestState == RecordingRequestState.Idle;
    }

    private bool CanStartRecording()
    {
        // Start and stop are mutually exclusive. Whenever the shared checks pass, exactly one of
        // the two is enabled.
        return CanPerformLocalCallRecordingOperation() && _callService.LocalCallRecordingInfo.IsLocalRecordingActive == false;
    }

    private bool CanStopRecording()
    {
        return CanPerformLocalCallRecordingOperation() && _callService.LocalCallRecordingInfo.IsLocalRecordingActive;
    }

    private void CallRecordingCommandsNotifyCanExecuteChanged()
    {
        StartLocalRecordingCommand.NotifyCanExecuteChanged();
        StopLocalRecordingCommand.NotifyCanExecuteChanged();
    }
}
