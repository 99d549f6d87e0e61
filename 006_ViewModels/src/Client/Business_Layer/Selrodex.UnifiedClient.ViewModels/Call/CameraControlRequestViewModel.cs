/*
 * Turns camera-control requests from the call service into view-model notifications and lets the
 * user answer them by starting or stopping local video. The constructor subscribes to the
 * service's NotificationRaised event. The handler keeps only CameraControlRequestReceived
 * notifications that carry a request payload, maps that payload with AutoMapper and raises it
 * through NotificationHelper. GetDisplayName turns a participant id into a name: the remote
 * participant's own name first, then the name of the contact with the same user id, then a
 * localized unknown string.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Services.Models.Contacts;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using RemoteParticipantInfo = Selrodex.UnifiedClient.Services.Models.Call.RemoteParticipantInfo;
using ServiceCallNotificationCode = Selrodex.UnifiedClient.Services.CallNotificationCode;
using ServiceModels = Selrodex.UnifiedClient.Services.Models;
using Strings = Selrodex.UnifiedClient.Resources.Strings;
using ParticipantControlEnableRequest = Selrodex.UnifiedClient.ViewModels.Models.ParticipantControlEnableRequest;

namespace Selrodex.UnifiedClient.ViewModels.Call;

public partial class CameraControlRequestViewModel : ViewModelBase<CallNotificationCodeDM>, ICameraControlRequestViewModel
{
    private readonly ICallService _callService;
    private readonly IContactsServiceSingleton _contactsService;
    private readonly IMapper _mapper;

    public CameraControlRequestViewModel(
        ICallService callService,
        IContactsServiceSingleton contactsService,
        IMapper mapper)
    {
        _callService = callService;
        _contactsService = contactsService;
        _mapper = mapper;

        // The handler runs for every call-service notification, and filtering happens inside
        // CallService_HandleNotificationRaised.
        _callService.NotificationRaised += CallService_HandleNotificationRaised;
    }

    [RelayCommand]
    public async Task AcceptCameraControlRequestAsync(ParticipantControlEnableRequest request)
    {
        // Enable true starts the local video stream and false stops it, so the request's flag
        // decides which call is awaited.
        if (request.Enable)
        {
            await _callService.StartLocalVideoStreamAsync();
        }
        else
        {
            await _callService.StopLocalVideoStreamAsync();
        }

        await _callService.RejectCameraControlRequestAsync();
    }

    [RelayCommand]
    public async Task RejectCameraControlRequestAsync()
    {
        await _callService.RejectCameraControlRequestAsync();
    }

    public string GetDisplayName(string participantId)
    {
        // This takes the first participant whose UserId matches, or null when none is in the call.
        // Null skips the contact lookup, so the result is Strings.Unknown.
        var remoteParticipant = _callService.RemoteParticipantInfos.FirstOrDefault(x => x.UserId == participantId);
        var contact = remoteParticipant != null ? GetContactFromServiceParticipant(remoteParticipant) : null;

        return GetDisplayName(remoteParticipant, contact);
    }

    private void CallService_HandleNotificationRaised(NotificationArgs<ServiceCallNotificationCode> args)
    {
        if (args.Code == ServiceCallNotificationCode.CameraControlRequestReceived)
        {
            // A notification whose payload is not a service ParticipantControlEnableRequest is
            // dropped, and no view-model notification is raised.
            if (args.Payload is ServiceModels.Call.ParticipantControlEnableRequest serviceRequest)
            {
                NotificationHelper.RaiseNormal(
                    CallNotificationCodeDM.CameraControlRequestReceived, _mapper.Map<ParticipantControlEnableRequest>(serviceRequest));
            }
        }
    }

    private ServiceModels.Contacts.Contact GetContactFromServiceParticipant(
        RemoteParticipantInfo remoteParticipantInfo)
    {
        return _contactsService.Instance.FindContactById(remoteParticipantInfo.UserId);
    }

    private static string GetDisplayName(RemoteParticipantInfo remoteParticipantInfo, Contact contact)
    {
        // An empty name counts as missing, so a participant with Name "" falls through to the
        // matching contact's name.
        if (!string.IsNullOrEmpty(remoteParticipantInfo?.Name))
        {
            return remoteParticipantInfo.Name;
        }

        // The localized Unknown string is used when there is no contact or the contact's Name is
        // null.
        return contact?.Name ?? Strings.Unknown;
    }
}
