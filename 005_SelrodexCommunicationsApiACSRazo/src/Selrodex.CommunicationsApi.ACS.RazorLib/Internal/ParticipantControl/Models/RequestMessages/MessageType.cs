/*
 * Kinds of request message sent between participants for control and recording.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.RequestMessages;

internal enum MessageType
{
    MicrophoneMute,
    LocalRecordingRequest,
    MicrophoneEnable,
    CameraEnable,
    FlashlightEnable
}
