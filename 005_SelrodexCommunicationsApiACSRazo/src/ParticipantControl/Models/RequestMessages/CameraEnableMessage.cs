/*
 * Asks for a camera to be switched on or off, optionally naming the video device to use.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.RequestMessages;

internal record struct CameraEnableMessage(bool Enable, string VideoDeviceId = "");
