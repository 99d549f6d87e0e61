namespace Selrodex.UnifiedClient.ViewModels.CallTranscript;

/// <summary>Notifications raised by the call transcript view model.</summary>
public enum CallTranscriptNotificationCodeDM
{
    ExpandSummary,
    EditSummaryCancelled,
    SummaryUpdated,
    UpdateSummaryFailed
}
