/*
 * Keeps a camera list and the selected camera in step with a camera service, mapping between
 * service and display models with AutoMapper. Construction registers a selection-change callback
 * and a notification handler on the service and starts a load; Dispose removes both. Selecting a
 * camera maps it back and hands it to the service, whose change callback then refreshes
 * SelectedCamera.
 */
using System.Diagnostics.CodeAnalysis;
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Camera;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;

namespace Selrodex.UnifiedClient.ViewModels;

public partial class SelectCameraViewModel : ViewModelBase<CameraNotificationCodeDM>, ISelectCameraViewModel
{
    [ObservableProperty]
    private JSCameraInfoDM? selectedCamera;

    /// <summary>
    /// Replacing Cameras re-evaluates SelectCameraCommand, because CanSelectCamera reads this list.
    /// </summary>
    [ObservableProperty]
    [property: MemberNotNull(nameof(_cameras))]
    [NotifyCanExecuteChangedFor(nameof(SelectCameraCommand))]
    private List<JSCameraInfoDM> _cameras = [];

    // Services
    private readonly ICameraService _cameraService;

    private readonly IMapper _mapper;

    private bool _disposed = false;

    public SelectCameraViewModel(ICameraService cameraService,
                                 IMapper mapper)
    {
        _cameraService = cameraService;
        _mapper = mapper;
        _cameraService.RegisterPropertyChangedCallback(nameof(ICameraService.SelectedCamera), HandleSelectedCameraChanged);
        _cameraService.NotificationRaised += HandleCameraServiceNotification;
        // The load is not awaited, so Cameras stays empty and the command disabled until the
        // service answers.
        _ = LoadAvailableCamerasAsync();
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cameraService.RemovePropertyChangedCallback(nameof(ICameraService.SelectedCamera), HandleSelectedCameraChanged);
                _cameraService.NotificationRaised -= HandleCameraServiceNotification;
            }

            _disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }


    private void HandleCameraServiceNotification(
        NotificationArgs<CameraNotificationCode, object> args)
    {
        // Every notification is reported as the same CameraError, whatever code the args carry.
        string message = CameraNotificationCodeDM.CameraError.ToString();

        NotificationHelper.RaiseError(CameraNotificationCodeDM.CameraError, message, null);
    }


    [RelayCommand(CanExecute = nameof(CanSelectCamera))]
    public async Task SelectCameraAsync(JSCameraInfoDM camera)
    {
        JSCameraInfo cameraInfo = _mapper.Map<JSCameraInfo>(camera);

        // A null camera or one with a blank DeviceId is ignored, so no selection is stored.
        if (camera != null && !String.IsNullOrWhiteSpace(camera.DeviceId))
        {
            await _cameraService.SetSelectedCameraIdAsync(cameraInfo);
        }
    }

    [RelayCommand]
    public async Task LoadAvailableCamerasAsync()
    {
        var list = await _cameraService.GetAvailableCamerasAsync(false);

        Cameras = _mapper.Map<List<JSCameraInfoDM>>(list);
        // SelectedCamera is mapped from the service's own selection rather than looked up in
        // Cameras.
        SelectedCamera = _mapper.Map<JSCameraInfoDM>(_cameraService.SelectedCamera);
    }

    private void HandleSelectedCameraChanged()
    {
        SelectedCamera = _mapper.Map<JSCameraInfoDM>(_cameraService.SelectedCamera);
    }

    private bool CanSelectCamera()
    {
        // With an empty list, selection is disabled.
        return Cameras.Any();
    }
}
