/*
 * Names alias in pairs: CamerasChanged and CurrentCamerasChanged are 0, SelectedCameraChanged and
 * CameraSelected are 1.
 */
namespace Selrodex.UnifiedClient.Services;

public enum DeviceManagerNotificationCode
{
    CamerasChanged,
    CurrentCamerasChanged = CamerasChanged,
    SelectedCameraChanged,
    CameraSelected = SelectedCameraChanged,
}
