namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.Capabilities;

/// <summary>
/// DataChannel Message Type: ParticipantControlCapabilityversions
/// </summary>
internal enum MessageType
{
    ParticipantControlCapabilitiesRequest,
    ParticipantControlCapabilitiesUpdate
}
