/*
 * Mirrors call-recording state from the call service and app configuration into observable
 * properties, and exposes start, stop, pause and resume commands that forward to the call service.
 * The constructor subscribes handlers to property changes on both services and to the call
 * service's notifications, then runs the settings handler once so the setting flag holds a value
 * before any change arrives. Each handler copies the values it cares about, recomputes recording
 * support where needed, and re-evaluates the CanExecute state of all four commands. Recording
 * notifications are turned into info notifications, and a separate lookup reports the status of a
 * stored recording in a knowledge collection.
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

public partial class CallRecordingViewModel : ViewModelBase<CallNotificationCodeDM>, ICallRecordingViewModel
{
    [ObservableProperty]
    private bool _isAcsRecordingActive;

    [ObservableProperty]
    private bool _isAcsRecordingStarted;

    [ObservableProperty]
    private bool _isCallRecordingAppSettingEnabled;

    [ObservableProperty]
    private bool _isCallRecordingEnabled;

    [ObservableProperty]
    private bool _isCallRecordingSupported;

    [ObservableProperty]
    private bool _isPrivateCall;

    [ObservableProperty]
    private bool _isRecordingStarted;

    [ObservableProperty]
    private bool _isTeamsRecordingStarted;

    [ObservableProperty]
    private bool _isTeamsMeeting;

    [ObservableProperty]
    private int _totalActiveLocalRecordings;

    private readonly IAppConfigurationService _appConfigurationService;
    private readonly ICallService _callService;
    private readonly IKnowledgeCollectionService _knowledgeCollectionService;
    /// <summary>
    /// Last seen value of the call service's IsCallActive, kept so HandleIsCallActiveChanged can
    /// tell an active-to-inactive transition from any other change.
    /// </summary>
    private bool _isCallActive;

    public CallRecordingViewModel(
        IAppConfigurationService appConfigurationService,
        ICallService callService,
        IKnowledgeCollectionService knowledgeCollectionService)
    {
        _appConfigurationService   = appConfigurationService;
        _callService               = callService;
        _knowledgeCollectionService = knowledgeCollectionService;

        _appConfigurationService.RegisterPropertyChangedCallback(nameof(IAppConfigurationService.EffectiveSettings), HandleApplicationSettingsChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.IsCallActive), HandleIsCallActiveChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.IsTeamsMeeting), HandleIsTeamsMeetingChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.CallRecordingInfo), HandleCallRecordingInfoChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.ActiveCallInfo), HandleActiveCallInfoChanged);
        // CallState has no handler of its own; a change only re-evaluates the commands, because
        // CanPerformCallRecordingOperation blocks every recording command while the call is
        // Disconnecting.
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.CallState), CallRecordingCommandsNotifyCanExecuteChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.LocalRecordingParticipants), HandleLocalRecordingParticipantsChanged);
        _callService.NotificationRaised += CallService_NotificationRaised;
        // Initial run, since the callback fires only on later changes to EffectiveSettings.
        HandleApplicationSettingsChanged();
    }

    /// <summary>
    /// The generated PauseRecordingCommand asks CanPauseRecording for its enabled state; that state
    /// refreshes only when CallRecordingCommandsNotifyCanExecuteChanged runs, so any new condition
    /// read there needs a matching change handler.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanPauseRecording))]
    public async Task PauseRecordingAsync()
    {
        await _callService.PauseRecordingAsync();
    }

    [RelayCommand(CanExecute = nameof(CanResumeRecording))]
    public async Task ResumeRecordingAsync()
    {
        await _callService.ResumeRecordingAsync();
    }

    [RelayCommand(CanExecute = nameof(CanStartRecording))]
    public async Task StartRecordingAsync()
    {
        await _callService.StartRecordingAsync();
    }

    [RelayCommand(CanExecute = nameof(CanStopRecording))]
    public async Task StopRecordingAsync()
    {
        await _callService.StopRecordingAsync();
    }

    /// <summary>
    /// Returns Unknown when no collection has collectionId, NotAvailable when the collection exists
    /// but holds no recording with callRecordingId, and otherwise Available or InProgress depending
    /// on whether the recording has a valid drive id; for example, a found recording without a
    /// valid drive id yields InProgress.
    /// </summary>
    public CallRecordingStatus GetCallRecordingStatus(string collectionId, string callRecordingId)
    {
        var status = CallRecordingStatus.Unknown;

        var collection = _knowledgeCollectionService.KnowledgeCollections.FirstOrDefault(c => c.Id == collectionId);

        if (collection != null)
        {
            var recording = collection.CallRecordings.Find(i => i.Id == callRecordingId);

            if (recording != null)
            {
                status = recording.HasValidDriveId() ? CallRecordingStatus.Available : CallRecordingStatus.InProgress;
            }
            else
            {
                status = CallRecordingStatus.NotAvailable;
            }
        }

        return status;
    }

    private void HandleApplicationSettingsChanged()
    {
        // A missing settings object, setting or value leaves the flag false.
        IsCallRecordingAppSettingEnabled = _appConfigurationService.EffectiveSettings?.CallRecordingEnabled?.EffectiveValue ?? default;
        CallRecordingCommandsNotifyCanExecuteChanged();
    }

    private void HandleIsCallActiveChanged()
    {
        // Raises the notice only on a true-to-false change; because _isCallActive starts false, a
        // call that was never seen active raises nothing.
        if (_isCallActive && !_callService.IsCallActive)
        {
            NotificationHelper.RaiseInfo(CallNotificationCodeDM.CallDeactivated);
        }

        _isCallActive = _callService.IsCallActive;
        CallRecordingCommandsNotifyCanExecuteChanged();
    }

    private void HandleCallRecordingInfoChanged()
    {
        // All five flags are copied from the same CallRecordingInfo before the commands are
        // re-evaluated, so the commands see one consistent snapshot.
        IsAcsRecordingActive        = _callService.CallRecordingInfo.IsAcsRecordingActive;
        IsAcsRecordingStarted       = _callService.CallRecordingInfo.IsAcsRecordingStarted;
        IsRecordingStarted          = _callService.CallRecordingInfo.IsRecordingStarted;
        IsTeamsRecordingStarted     = _callService.CallRecordingInfo.IsTeamsRecordingStarted;
        IsCallRecordingEnabled      = _callService.CallRecordingInfo.IsEnabled;
        CallRecordingCommandsNotifyCanExecuteChanged();
    }

    private void HandleIsTeamsMeetingChanged()
    {
        IsTeamsMeeting = _callService.IsTeamsMeeting;
        UpdateIsCallRecordingSupported();
        CallRecordingCommandsNotifyCanExecuteChanged();
    }

    private void HandleActiveCallInfoChanged()
    {
        // The call counts as private when its context is not a KnowledgeCollectionContext or its
        // collection id is null, empty or whitespace.
        IsPrivateCall = string.IsNullOrWhiteSpace((_callService.ActiveCallInfo.Context as KnowledgeCollectionContext)?.CollectionId);
        UpdateIsCallRecordingSupported();
        CallRecordingCommandsNotifyCanExecuteChanged();
    }

    private void HandleLocalRecordingParticipantsChanged()
    {
        // Counts only active participants, for example three participants with two active gives 2;
        // the commands are not re-evaluated because none of them reads this count.
        TotalActiveLocalRecordings = _callService.LocalRecordingParticipants.Where(x => x.IsActive).Count();
    }

    private void UpdateIsCallRecordingSupported()
    {
        // Recomputed only when the Teams-meeting flag or the active call info changes; it needs a
        // non-Teams, non-private call and a non-blank knowledge capture drive id.
        IsCallRecordingSupported = !IsTeamsMeeting &&
                                   !IsPrivateCall &&
                                   !string.IsNullOrWhiteSpace(_appConfigurationService.EffectiveSettings?.KnowledgeCaptureDriveId?.EffectiveValue);
    }

    private void CallService_NotificationRaised(NotificationArgs<CallNotificationCode, object?> args)
    {
        // Any other notification code is ignored.
        switch (args.Code)
        {
            case CallNotificationCode.CallRecordingStarted:
                NotificationHelper.RaiseInfo(CallNotificationCodeDM.CallRecordingStarted);
                break;

            case CallNotificationCode.CallRecordingStopped:
                NotificationHelper.RaiseInfo(CallNotificationCodeDM.CallRecordingStopped);
                break;

            case CallNotificationCode.TeamsRecordingStarted:
                NotificationHelper.RaiseInfo(CallNotificationCodeDM.TeamsRecordingStarted);
                break;

            case CallNotificationCode.TeamsRecordingStopped:
                NotificationHelper.RaiseInfo(CallNotificationCodeDM.TeamsRecordingStopped);
                break;
        }
    }

    private bool CanPerformCallRecordingOperation()
    {
        // Shared gate for all four commands: an active, non-disconnecting, non-Teams, non-private
        // call with a call id, recording enabled, a configured drive id, and no recording request
        // still pending, since RecordingRequestState must be Idle.
        return _callService.IsCallActive &&
               !IsTeamsMeeting &&
               _callService.CallState != CallState.Disconnecting &&
               !string.IsNullOrEmpty(_callService.ActiveCallInfo.CallId) &&
               _callService.CallRecordingInfo.IsEnabled &&
               !IsPrivateCall &&
               !string.IsNullOrWhiteSpace(_appConfigurationService.EffectiveSettings?.KnowledgeCaptureDriveId?.EffectiveValue) &&
               _callService.CallRecordingInfo.RecordingRequestState == RecordingRequestState.Idle;
    }

    private bool CanPauseRecording()
    {
        // Pause needs a recording that is active and currently started; together the four checks
        // form a table, for example active and started allows Pause and Stop, active and not
        // started allows Resume and Stop, and inactive allows only Start.
        return CanPerformCallRecordingOperation() &&
               _callService.CallRecordingInfo.IsAcsRecordingActive &&
               _callService.CallRecordingInfo.IsAcsRecordingStarted;
    }

    private bool CanResumeRecording()
    {
        // Resume covers an active recording that is not currently started, meaning it is paused.
        return CanPerformCallRecordingOperation() &&
               _callService.CallRecordingInfo.IsAcsRecordingActive &&
              !_callService.CallRecordingInfo.IsAcsRecordingStarted;
    }

    private bool CanStartRecording()
    {
        // Start is offered only when no ACS recording is active, so it never overlaps with Stop,
        // Pause or Resume.
        return CanPerformCallRecordingOperation() &&
              !_callService.CallRecordingInfo.IsAcsRecordingActive;
    }

    private bool CanStopRecording()
    {
        // Stop is offered whenever an ACS recording is active, whether it is started or paused.
        return CanPerformCallRecordingOperation() &&
               _callService.CallRecordingInfo.IsAcsRecordingActive;
    }

    /// <summary>
    /// Called by every state handler except the local-recordings one, so the view re-queries each
    /// command's CanExecute after the inputs change.
    /// </summary>
    private void CallRecordingCommandsNotifyCanExecuteChanged()
    {
        StartRecordingCommand.NotifyCanExecuteChanged();
        StopRecordingCommand.NotifyCanExecuteChanged();
        PauseRecordingCommand.NotifyCanExecuteChanged();
        ResumeRecordingCommand.NotifyCanExecuteChanged();
    }
}
