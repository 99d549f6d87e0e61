using System.Text.Json;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.RequestMessages;

internal record struct DataChannelMessage(MessageType Type, JsonElement? Data);
