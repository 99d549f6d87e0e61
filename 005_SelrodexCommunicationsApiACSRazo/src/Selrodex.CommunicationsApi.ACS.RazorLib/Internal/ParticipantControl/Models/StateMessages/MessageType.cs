/*
 * Request and update message kinds for microphone, camera and flashlight state; this enum has the
 * same name as the one in RequestMessages.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.StateMessages;

internal enum MessageType
{
    MicrophoneStateRequest,
    MicrophoneStateUpdate,
    CameraStateRequest,
    CameraStateUpdate,
    FlashlightStateRequest,
    FlashlightStateUpdate
}
