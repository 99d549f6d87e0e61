/*
 * Pairs a message type with an optional JSON payload element, which may be null.
 */
using System.Text.Json;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.StateMessages
{
    internal record struct DataChannelMessage(MessageType Type, JsonElement? Data);
}
