namespace Selrodex.UnifiedClient.ViewModels.Models.CallTranscript;

/// <summary>
/// The <see cref="CallTranscriptSummaryStatus"/> enum provides values that can be used to represent the status of call transcript summarization.
/// </summary>
public enum CallTranscriptSummaryStatus
{
    Unknown,
    Available,
    NotAvailable
}
