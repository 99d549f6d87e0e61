/*
 * Turns microphone control requests raised by the call service into UI notifications and lets the
 * user answer them. The constructor subscribes to the service's NotificationRaised event. A
 * MicrophoneControlRequestReceived notification with a service request payload is mapped to the
 * view-model request model and raised again under the matching view-model code. The accept and
 * reject commands then call back into the service. GetDisplayName resolves the requesting
 * participant's name from the call's participant list and the contacts service.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Services.Models.Contacts;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using System.Linq;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.ViewModels.Call;

/// <summary>
/// Represents the view model for microphone control requests.
/// </summary>
public partial class MicrophoneControlRequestViewModel : ViewModelBase<CallNotificationCodeDM>, IMicrophoneControlRequestViewModel
{
    private readonly ICallService _callService;
    private readonly IContactsServiceSingleton _contactsService;
    private readonly AutoMapper.IMapper _mapper;

    public MicrophoneControlRequestViewModel(ICallService callService, IContactsServiceSingleton contactsService, AutoMapper.IMapper mapper)
    {
        _callService = callService;
        _contactsService = contactsService;
        _mapper = mapper;
        _callService.NotificationRaised += CallService_HandleNotificationRaised;
    }

    /// <summary>
    /// Accepts microphone control request.
    /// </summary>
    [RelayCommand]
    public async Task AcceptMicrophoneControlRequestAsync(Models.ParticipantControlEnableRequest request)
    {
        // Unmute only when the request asks to enable the microphone; a request with Enable false
        // leaves the local mute state untouched here.
        if (request.Enable)
        {
            await _callService.UnmuteAsync();
        }

        await _callService.RejectMicrophoneControlRequestAsync();
    }

    /// <summary>
    /// Rejects microphone control request.
    /// </summary>
    [RelayCommand]
    public async Task RejectMicrophoneControlRequestAsync()
    {
        await _callService.RejectMicrophoneControlRequestAsync();
    }

    /// <summary>
    /// Gets a display name from a participant ID.
    /// </summary>
    /// <param name="participantId">A participant ID.</param>
    /// <returns>The display name.</returns>
    public string GetDisplayName(string participantId)
    {
        // No matching participant gives null, which skips the contact lookup and leads to the
        // Unknown fallback.
        RemoteParticipantInfo remoteParticipantInfo = _callService.RemoteParticipantInfos.FirstOrDefault(x => x.UserId == participantId);
        Contact contact = remoteParticipantInfo is not null ? GetContactFromServiceParticipant(remoteParticipantInfo) : null;

        return GetDisplayName(remoteParticipantInfo, contact);
    }

    private void CallService_HandleNotificationRaised(NotificationArgs<CallNotificationCode, object> args)
    {
        switch (args.Code)
        {
            case CallNotificationCode.MicrophoneControlRequestReceived:
                // Payloads of any other type are dropped without raising a notification.
                if (args.Payload is Services.Models.Call.ParticipantControlEnableRequest request)
                {
                    NotificationHelper.RaiseNormal(CallNotificationCodeDM.MicrophoneControlRequestReceived, _mapper.Map<Models.ParticipantControlEnableRequest>(request));
                }
                break;
        }
    }

    private Contact GetContactFromServiceParticipant(RemoteParticipantInfo remoteParticipantInfo)
    {
        return _contactsService.Instance.FindContactById(remoteParticipantInfo.UserId);
    }

    private static string GetDisplayName(RemoteParticipantInfo remoteParticipantInfo, Contact contact)
    {
        // Name order is the participant's own name if non-empty, then the contact's name, then the
        // localized Unknown string. For example, a participant with an empty name whose contact is
        // named Ann yields Ann. An empty contact name is returned as is, because the ?? operator
        // falls through only on null.
        if (!string.IsNullOrEmpty(remoteParticipantInfo?.Name))
        {
            return remoteParticipantInfo.Name;
        }

        return contact?.Name ?? Resources.Strings.Unknown;
    }
}
