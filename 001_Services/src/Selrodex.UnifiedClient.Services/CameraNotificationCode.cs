/*
 * Camera notification codes, from ErrorGettingAvailableCameras at 0 through CaptureFailed at 5.
 */
namespace Selrodex.UnifiedClient.Services;

public enum CameraNotificationCode
{
    ErrorGettingAvailableCameras,
    ErrorGettingDefaultCamera,
    ErrorStartingCamera,
    ErrorStoppingCamera,
    ErrorCapturingImage,
    CaptureFailed,
}
