namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>State of a scheduled Flow job or of one of its tasks, parsed from the Flow API's status text.</summary>
public enum FlowJobStatus
{
    Unknown,
    NotStarted,
    Scheduled,
    Active,
    InProgress,
    Overdue,
    Completed,
    Abandoned
}
