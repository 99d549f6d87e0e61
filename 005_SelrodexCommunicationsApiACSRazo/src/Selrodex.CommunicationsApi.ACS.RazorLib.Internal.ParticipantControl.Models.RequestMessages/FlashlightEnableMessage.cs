namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.RequestMessages;

internal record struct FlashlightEnableMessage(bool Enable);
