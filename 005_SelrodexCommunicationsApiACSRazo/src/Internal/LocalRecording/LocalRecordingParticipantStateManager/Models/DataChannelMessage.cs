using System.Text.Json;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.LocalRecording.LocalRecordingParticipantStateManager.Models
{
    /// <summary>
    /// This struct represents a message exchanged via a Data Channel.
    /// </summary>
    internal record struct DataChannelMessage(MessageType Type, JsonElement? Data);
}
