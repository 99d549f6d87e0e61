namespace Selrodex.UnifiedClient.ViewModels.Models.CallTranscript;

/// <summary>
/// The <see cref="CallTranscriptStatus"/> enum provides values that can be used to represent the status of call transcription.
/// </summary>
public enum CallTranscriptStatus
{
    Unknown,
    Available,
    NotAvailable
}
