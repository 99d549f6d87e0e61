/*
 * Immutable state request. Its MessageType is the StateMessages enum rather than a string, so how
 * it serializes depends on the serializer's enum settings.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.StateMessages;

internal class StateRequestMessage
{
    #region serialized to Json and passed to ACS javascript SendMessage()
    public MessageType MessageType { get; }

    public int Version { get; }

    public string ParticipantId { get; }
    #endregion

    public StateRequestMessage(
        MessageType messageType,
        int version,
        string participantId)
    {
        MessageType = messageType;
        Version = version;
        ParticipantId = participantId;
    }
}
