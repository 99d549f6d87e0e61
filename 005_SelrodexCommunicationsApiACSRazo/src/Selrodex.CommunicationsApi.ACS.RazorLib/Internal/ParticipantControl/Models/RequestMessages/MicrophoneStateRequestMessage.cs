/*
 * Immutable microphone message carrying the wanted enabled flag together with a version, a
 * participant id and a string message type.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.RequestMessages;

internal class MicrophoneStateRequestMessage
{
    #region serialized to Json and passed to ACS javascript SendMessage()
    public int Version { get; }

    public string ParticipantId { get; }

    public bool Enabled { get; }

    public string MessageType { get; }
    #endregion

    public MicrophoneStateRequestMessage(
        int version,
        string participantId,
        bool enabled,
        string messageType)
    {
        Version = version;
        ParticipantId = participantId;
        Enabled = enabled;
        MessageType = messageType;
    }
}
