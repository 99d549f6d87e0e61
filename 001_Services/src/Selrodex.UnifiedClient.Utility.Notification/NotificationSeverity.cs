namespace Selrodex.UnifiedClient.Utility.Notification;

/// <summary>How serious a notification is; the values line up with the UI's alert severities.</summary>
public enum NotificationSeverity
{
    Normal = 0,
    Info = 1,
    Success = 2,
    Warning = 3,
    Error = 4,
    Completed = Success
}
