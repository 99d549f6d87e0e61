namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>Data model of DocumentFeedback.StateValue: whether Ida answers from a document.</summary>
public enum DocumentStateDM
{
    Excluded = 0,
    Included = 1
}
