using System.Text.Json.Serialization;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.RequestMessages;

[JsonDerivedType(typeof(StartLocalRecordingRequestMessage), nameof(LocalRecordingRequestMessageType.Start))]
internal class LocalRecordingRequestMessage(LocalRecordingRequestMessageType localRecordingRequest)
{
    public LocalRecordingRequestMessageType LocalRecordingRequest { get; } = localRecordingRequest;
}
