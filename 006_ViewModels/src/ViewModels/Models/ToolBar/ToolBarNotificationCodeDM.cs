namespace Selrodex.UnifiedClient.ViewModels.Models.ToolBar;

/// <summary>
/// The notification code for the ToolBar service
/// </summary>
public enum ToolBarNotificationCodeDM
{
    /// <summary>
    /// Error occurred during initialization.
    /// </summary>
    InitializationError
}
