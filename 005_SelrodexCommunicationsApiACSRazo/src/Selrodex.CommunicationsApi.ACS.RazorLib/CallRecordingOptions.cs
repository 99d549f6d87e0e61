namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public record CallRecordingOptions(CallRecordingClient? CallRecordingClient, bool Enabled)
{
    public bool IsValid => CallRecordingClient is { HttpClient: not null };
}
