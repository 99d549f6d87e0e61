namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.RequestMessages;

internal record struct MicrophoneEnableMessage(bool Enable, string MicrophoneDeviceId = "");
