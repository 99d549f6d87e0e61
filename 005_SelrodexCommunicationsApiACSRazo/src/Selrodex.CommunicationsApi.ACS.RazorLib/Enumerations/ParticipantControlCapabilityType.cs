/*
 * The four kinds of control one participant may hold over another.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public enum ParticipantControlCapabilityType
{
    MicrophoneControl,
    CameraControl,
    RecordingControl,
    FlashlightControl
}
