/*
 * Immutable message holding a version, a participant id, a message type and a payload. All four
 * are set once in the constructor. The message type and payload travel as plain strings, so the
 * sender decides their text.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.Capabilities;

internal class CapabilitiesRequestMessage
{
     #region serialized to Json and passed to ACS javascript SendMessage()
    public int Version { get; }

    public string ParticipantId { get; }

    public string MessageType { get; }

    public string Payload { get; }
    #endregion

     public CapabilitiesRequestMessage(
        int version,
        string participantId,
        string messageType,
        string payload)
    {
        Version = version;
        ParticipantId = participantId;
        MessageType = messageType;
        Payload = payload;
    }
}
