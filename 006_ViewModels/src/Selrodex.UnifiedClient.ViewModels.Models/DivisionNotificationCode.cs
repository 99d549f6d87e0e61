namespace Selrodex.UnifiedClient.ViewModels.Models;

/// <summary>Outcome of a division request; the aliases are the names the settings pages listen for.</summary>
public enum DivisionNotificationCode
{
    Created,
    Updated,
    Deleted,
    Failure,
    Complete = Created,
    DivisionCreated = Created,
    DivisionUpdated = Updated,
    DivisionDeleted = Deleted,
    Error = Failure
}
