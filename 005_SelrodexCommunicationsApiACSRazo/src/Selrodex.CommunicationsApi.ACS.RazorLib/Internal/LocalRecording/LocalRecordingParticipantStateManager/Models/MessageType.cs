namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.LocalRecording.LocalRecordingParticipantStateManager.Models;

/// <summary>
/// ACS CallDataChannel Message Type: RemoteParticipantControlCapabilities
/// </summary>
internal enum MessageType
{
    /// <summary>
    /// State Messages, Use Synthesized Parameter 'payloadId' to keep track of payloads.
    /// </summary>
    LocalRecordingParticipantStateUpdate,
    LocalRecordingParticipantStateRequest,
}
