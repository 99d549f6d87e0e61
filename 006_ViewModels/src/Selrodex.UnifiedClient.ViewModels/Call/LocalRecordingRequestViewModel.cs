/*
 * Handles local recording requests between call participants. It accepts or rejects incoming
 * requests, and it sends start or stop requests to a chosen participant, gated on an active
 * non-private call and that participant's RecordingControl capability. The constructor registers
 * property callbacks and subscribes to the service's NotificationRaised event, whose codes are
 * turned into view-layer notifications. It also keeps a mapped copy of the recording participants
 * and raises a notice when the call stops being active.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Services.Models.Contacts;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;

namespace Selrodex.UnifiedClient.ViewModels.Call;

public partial class LocalRecordingRequestViewModel : ViewModelBase<CallNotificationCodeDM>, ILocalRecordingRequestViewModel
{
    private readonly ICallService _callService;
    private readonly IContactsServiceSingleton _contactsService;
    private readonly IMapper _mapper;
    /// <summary>
    /// Last IsCallActive value seen. It starts false and is used only to detect the change from
    /// active to inactive.
    /// </summary>
    private bool _isCallActive;
    /// <summary>
    /// Replaced with a newly mapped list on every service change rather than edited in place, so
    /// bindings see a new instance.
    /// </summary>
    [ObservableProperty] private List<Models.Call.LocalRecordingParticipantInfo> _localRecordingParticipants = [];

    public LocalRecordingRequestViewModel(ICallService callService, IContactsServiceSingleton contactsService, IMapper mapper)
    {
        _callService = callService;
        _contactsService = contactsService;
        _mapper = mapper;

        _callService.RegisterPropertyChangedCallback(nameof(ICallService.IsCallActive), HandleIsCallActiveChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.ActiveCallInfo), RequestCommandsNotifyCanExecuteChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.LocalRecordingParticipants), HandleLocalRecordingParticipantsChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.ParticipantControlCapabilities), RequestCommandsNotifyCanExecuteChanged);
        _callService.NotificationRaised += CallService_HandleNotificationRaised;
    }

    [RelayCommand]
    public async Task AcceptLocalRecordingRequestAsync(Models.LocalRecordingRequest localRecordingRequest)
    {
        // Any request type other than Start is handled as a stop.
        if (localRecordingRequest.RequestType == Models.LocalRecordingRequestType.Start)
        {
            await _callService.StartLocalRecordingAsync();
        }
        else
        {
            await _callService.StopLocalRecordingAsync();
        }

        // Runs after the start or stop has finished, using the same service call as the reject
        // command.
        await _callService.RejectLocalRecordingRequestAsync();
    }

    [RelayCommand]
    public async Task RejectLocalRecordingRequestAsync()
    {
        await _callService.RejectLocalRecordingRequestAsync();
    }

    /// <summary>
    /// The conditions match CanSendStopLocalRecordingRequest. The parameter decides whose
    /// RecordingControl capability is checked.
    /// </summary>
    private bool CanSendStartLocalRecordingRequest(LocalRecordingRequestParameters parameters)
    {
        return CanPerformCallOperation() &&
               !IsPrivateCall &&
               ParticipantHasCapabilityEnabled(ParticipantControlCapabilityType.RecordingControl, parameters.ParticipantId);
    }

    [RelayCommand(CanExecute = nameof(CanSendStartLocalRecordingRequest))]
    public async Task SendStartLocalRecordingRequestAsync(LocalRecordingRequestParameters parameters)
    {
        await _callService.SendStartLocalRecordingRequestAsync(parameters.ParticipantId);
    }

    private bool CanSendStopLocalRecordingRequest(LocalRecordingRequestParameters parameters)
    {
        return CanPerformCallOperation() &&
               !IsPrivateCall &&
               ParticipantHasCapabilityEnabled(ParticipantControlCapabilityType.RecordingControl, parameters.ParticipantId);
    }

    [RelayCommand(CanExecute = nameof(CanSendStopLocalRecordingRequest))]
    public async Task SendStopLocalRecordingRequestAsync(LocalRecordingRequestParameters parameters)
    {
        await _callService.SendStopLocalRecordingRequestAsync(parameters.ParticipantId);
    }

    public string GetDisplayName(string participantId)
    {
        // Matches on UserId among remote participants. The contact lookup runs only when a
        // participant is found.
        var participant = _callService.RemoteParticipantInfos.FirstOrDefault(x => x.UserId == participantId);
        var contact = participant != null ? GetContactFromServiceParticipant(participant) : null;

        return GetDisplayName(participant, contact);
    }

    private void HandleIsCallActiveChanged()
    {
        // A notice is raised only when the value goes from true to false. Repeated false reports
        // or a false-to-true change raise nothing.
        if (_isCallActive && !_callService.IsCallActive)
        {
            // Call is no longer active.
            NotificationHelper.RaiseInfo(CallNotificationCodeDM.CallDeactivated);
        }

        // Track _isCallActive to determine when call state has changed to inactive.
        _isCallActive = _callService.IsCallActive;
    }

    private void HandleLocalRecordingParticipantsChanged()
    {
        LocalRecordingParticipants = _mapper.Map<List<Models.Call.LocalRecordingParticipantInfo>>(_callService.LocalRecordingParticipants);
    }

    /// <summary>
    /// Codes not listed here are ignored.
    /// </summary>
    private void CallService_HandleNotificationRaised(NotificationArgs<CallNotificationCode, object> args)
    {
        switch (args.Code)
        {
            case CallNotificationCode.LocalRecordingRequestReceived:
                // A LocalRecordingRequestReceived event whose payload is not a service
                // LocalRecordingRequest raises no notification.
                if (args.Payload is Services.Models.Call.LocalRecordingRequest localRecordingRequest)
                {
                    // The service request is mapped to the view-model request type, which
                    // AcceptLocalRecordingRequestAsync later receives back.
                    NotificationHelper.RaiseNormal(CallNotificationCodeDM.LocalRecordingRequestReceived, _mapper.Map<Models.LocalRecordingRequest>(localRecordingRequest));
                }
                break;

            case CallNotificationCode.LocalRecordingStarted:
                NotificationHelper.RaiseInfo(CallNotificationCodeDM.LocalRecordingStarted);
                break;

            case CallNotificationCode.LocalRecordingStopped:
                NotificationHelper.RaiseInfo(CallNotificationCodeDM.LocalRecordingStopped);
                break;
        }
    }

    private Contact GetContactFromServiceParticipant(Services.Models.Call.RemoteParticipantInfo remoteParticipantInfo)
    {
        return _contactsService.Instance.FindContactById(remoteParticipantInfo.UserId);
    }

    private static string GetDisplayName(Services.Models.Call.RemoteParticipantInfo? remoteParticipantInfo, Contact? contact)
    {
        // Order of preference is a non-empty participant Name, then the contact's Name, then
        // Strings.Unknown. For example, a participant with Name "" and no matching contact yields
        // Strings.Unknown.
        return !string.IsNullOrEmpty(remoteParticipantInfo?.Name) ?
            remoteParticipantInfo.Name :
            contact?.Name ?? Strings.Unknown;
    }

    private bool CanPerformCallOperation()
    {
        // A CallId made only of whitespace passes this check, because it uses IsNullOrEmpty.
        return _callService.IsCallActive &&
               _callService.CallState != Services.Models.Call.CallState.Disconnected &&
               !string.IsNullOrEmpty(_callService.ActiveCallInfo.CallId);
    }

    /// <summary>
    /// The same rule as in LocalCallRecordingViewModel: no KnowledgeCollectionContext, or a blank
    /// CollectionId, means private.
    /// </summary>
    private bool IsPrivateCall => string.IsNullOrWhiteSpace((_callService.ActiveCallInfo.Context as KnowledgeCollectionContext)?.CollectionId);

    /// <summary>
    /// Only the two send-request commands are refreshed. The accept and reject commands have no
    /// CanExecute.
    /// </summary>
    private void RequestCommandsNotifyCanExecuteChanged()
    {
        SendStartLocalRecordingRequestCommand.NotifyCanExecuteChanged();
        SendStopLocalRecordingRequestCommand.NotifyCanExecuteChanged();
    }

    public bool ParticipantHasCapabilityEnabled(ParticipantControlCapabilityType capabilityType, string userId)
    {
        var retVal = false;

        try
        {
            var capabilitiesList = _callService.ParticipantControlCapabilities;
            // Uses the first entry whose ParticipantId equals userId. An index of -1 means the
            // participant has no capabilities listed.
            var capabilities = capabilitiesList.FindIndex(x => x.ParticipantId == userId);

            if (capabilities >= 0)
            {
                var foundCapability = capabilitiesList[capabilities];

                // A missing capability, a null capability or any exception in the lookup leaves
                // the result false.
                if (foundCapability.TryGetCapability(capabilityType, out var capability))
                {
                    if (capability != null)
                    {
                        retVal = capability.Value.Enabled;
                    }
                }
            }
        }
        catch { }

        return retVal;
    }
}
