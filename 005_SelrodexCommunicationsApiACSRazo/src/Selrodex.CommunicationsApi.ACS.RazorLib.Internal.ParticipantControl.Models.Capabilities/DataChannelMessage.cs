using System.Text.Json;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.Capabilities;

internal record struct DataChannelMessage(MessageType Type, JsonElement? Data);
