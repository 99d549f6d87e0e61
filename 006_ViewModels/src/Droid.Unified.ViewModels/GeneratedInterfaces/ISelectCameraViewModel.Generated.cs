/*
 * Declares a camera picker view model whose notifications are typed by CameraNotificationCodeDM.
 * It holds the camera list and the current selection, loads cameras through one async command and
 * selects a camera through a second async command that takes the camera info.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>
/// Defines the contract for the SelectCameraViewModel.
/// </summary>
public partial interface ISelectCameraViewModel : IViewModelBase<CameraNotificationCodeDM>
{
    List<JSCameraInfoDM> Cameras { get; set; }
    JSCameraInfoDM SelectedCamera { get; set; }
    IAsyncRelayCommand<JSCameraInfoDM> SelectCameraCommand { get; }
    IAsyncRelayCommand LoadAvailableCamerasCommand { get; }
}
