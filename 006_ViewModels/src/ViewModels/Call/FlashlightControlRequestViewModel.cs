using AutoMapper;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Contacts;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using CallModels = Selrodex.UnifiedClient.Services.Models.Call;
using LocServices = Selrodex.UnifiedClient.Resources;

namespace Selrodex.UnifiedClient.ViewModels.Call;

/// <summary>
/// The flashlight control request view model
/// </summary>
/// <seealso cref="IFlashlightControlRequestViewModel" />
public partial class FlashlightControlRequestViewModel
    : ViewModelBase<CallNotificationCodeDM>, IFlashlightControlRequestViewModel
{
    #region Fields
    private readonly ICallService _callService;
    private readonly IContactsServiceSingleton _contactsService;
    private readonly IMapper _mapper;
    #endregion

    #region Constructor
    public FlashlightControlRequestViewModel(ICallService callService, IContactsServiceSingleton contactsService, IMapper mapper)
    {
        _callService = callService;
        _contactsService = contactsService;
        _mapper = mapper;
        ((INotificationRaiser<CallNotificationCode, object>)_callService).NotificationRaised += CallService_HandleNotificationRaised;
    }
    #endregion

    #region AsyncCommands
    [RelayCommand]
    public async Task AcceptFlashlightControlRequestAsync(ParticipantControlEnableRequest request)
    {
        if (request.Enable)
        {
            await _callService.StartFlashlightAsync();
        }
        else
        {
            await _callService.StopFlashlightAsync();
        }
        await _callService.RejectFlashlightControlRequestAsync();
    }
    [RelayCommand]
    public async Task RejectFlashlightControlRequestAsync()
    {
        await _callService.RejectFlashlightControlRequestAsync();
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Gets the display name for the attendee with the specified Id.
    /// </summary>
    /// <param name="participantId">The attendee id.</param>
    /// <returns>
    /// Returns the display name for the attendee with the specified Id.
    /// </returns>
    public string GetDisplayName(string participantId)
    {
        var remoteParticipantInfo = _callService.RemoteParticipantInfos.FirstOrDefault(x => x.UserId == participantId);
        var contact = remoteParticipantInfo != null ? GetContactFromServiceParticipant(remoteParticipantInfo) : null;
        return GetDisplayName(remoteParticipantInfo, contact);
    }
    #endregion

    #region INotificationHandler implementation
    private void CallService_HandleNotificationRaised(NotificationArgs<Selrodex.UnifiedClient.Services.CallNotificationCode, object> args)
    {
        if (args.Code == Selrodex.UnifiedClient.Services.CallNotificationCode.FlashlightControlRequestReceived)
        {
            if(args.Payload is CallModels.ParticipantControlEnableRequest request)
            {
                NotificationHelper.RaiseNormal(
                    CallNotificationCodeDM.FlashlightControlRequestReceived,
                    _mapper.Map<Models.ParticipantControlEnableRequest>(request));
            }                
        }
    }
    #endregion
    #region Helper Methods
    /// <summary>
    /// Gets the contact from service participant.
    /// </summary>
    /// <param name="remoteParticipantInfo">The remote participant information.</param>
    /// <returns>
    /// Returns the contact from service participant.
    /// </returns>
    private Contact? GetContactFromServiceParticipant(
        CallModels.RemoteParticipantInfo remoteParticipantInfo)
    {
        return _contactsService.Instance.FindContactById(remoteParticipantInfo.UserId);
    }
    /// <summary>
    /// Gets the display name.
    /// </summary>
    /// <param name="remoteParticipantInfo">The remote participant information.</param>
    /// <param name="contact">The contact.</param>
    /// <returns>
    /// Returns the display name.
    /// </returns>
    private static string GetDisplayName(CallModels.RemoteParticipantInfo? remoteParticipantInfo, Contact? contact)
    {
        if (!string.IsNullOrEmpty(remoteParticipantInfo?.Name))
        {
            return remoteParticipantInfo.Name;
        }
        return contact?.Name ?? LocServices.Strings.Unknown;
    }
    #endregion
}
