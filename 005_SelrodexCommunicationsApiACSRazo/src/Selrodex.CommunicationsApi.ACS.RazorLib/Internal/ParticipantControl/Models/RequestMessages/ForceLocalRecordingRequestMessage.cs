/*
 * Immutable message with a version, a target participant id and a string message type, fixed at
 * construction. Unlike the microphone message, it carries no enabled flag.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.RequestMessages;

internal class ForceLocalRecordingRequestMessage
{
    #region serialized to Json and passed to ACS javascript SendMessage()
    public int Version { get; }

    public string ParticipantId { get; }

    public string MessageType { get; }
    #endregion

    public ForceLocalRecordingRequestMessage(
        int version,
        string participantId,
        string messageType)
    {
        Version = version;
        ParticipantId = participantId;
        MessageType = messageType;
    }
}
