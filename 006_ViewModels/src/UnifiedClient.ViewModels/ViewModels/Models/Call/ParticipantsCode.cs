/*
 * Participant event codes, covering spotlight scaling, snapshot progress, camera changes and
 * pan-zoom loss.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models.Call;

public enum ParticipantsCodeDM
{
    SpotlightedImageScalingModeChanged,
    SnapshotStarted,
    SnapshotComplete,
    CamerasChanged,
    SelectedCameraChanged,
    StreamPanZoomUnavailable
}
