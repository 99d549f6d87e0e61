namespace Selrodex.UnifiedClient.Services.Models.Flow;

/// <summary>
/// Job state.
/// </summary>
public enum JobState
{
    Overdue, Completed, InProgress, NotStarted, Abandoned
}
