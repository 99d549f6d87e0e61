namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>Notifications raised by the camera view models.</summary>
public enum CameraNotificationCodeDM
{
    Unknown,
    CameraError,
    CameraInitializationFailed,
    CaptureFailed,
    CaptureImageFailed,
    CaptureAndAnalyseImageFailed,
    ComputerVisionError,
    ImageCaptured,
    ImageCapturedForCV
}
