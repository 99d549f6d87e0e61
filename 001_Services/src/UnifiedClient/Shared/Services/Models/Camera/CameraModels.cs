/*
 * Camera settings: the flash mode, and whether a video recording start or stop has been requested.
 */
namespace Selrodex.UnifiedClient.Services.Models.Camera
{
    public enum CameraFlash
    {
        Disabled,
        Auto
    }

    public enum VideoRecordingRequestState
    {
        Idle,
        StartRequested,
        StopRequested,
    }
}
