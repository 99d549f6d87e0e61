/*
 * Handles a request to control the camera: an async accept that takes a
 * ParticipantControlEnableRequest, an async reject with no argument, and a display-name lookup by
 * participant id.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using System.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels.Call;

public interface ICameraControlRequestViewModel : IViewModelBase<CallNotificationCodeDM>, INotifyPropertyChanged
{
    #region Commands

    IAsyncRelayCommand<ParticipantControlEnableRequest> AcceptCameraControlRequestCommand { get; }

    IAsyncRelayCommand RejectCameraControlRequestCommand { get; }

    #endregion

    string GetDisplayName(string participantId);
}
