namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.RequestMessages;

internal class StartLocalRecordingRequestMessage(StartLocalRecordingOptions startLocalRecordingOptions)
    : LocalRecordingRequestMessage(LocalRecordingRequestMessageType.Start)
{
    public StartLocalRecordingOptions StartLocalRecordingOptions { get; } = startLocalRecordingOptions;
}
