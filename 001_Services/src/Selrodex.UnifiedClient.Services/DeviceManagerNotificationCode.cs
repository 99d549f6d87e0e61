namespace Selrodex.UnifiedClient.Services;

public enum DeviceManagerNotificationCode
{
    CamerasChanged,
    CurrentCamerasChanged,
    CameraSelected,
    SelectedCameraChanged,
}
