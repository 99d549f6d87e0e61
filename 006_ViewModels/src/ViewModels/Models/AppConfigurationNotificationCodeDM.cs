namespace Selrodex.UnifiedClient.ViewModels.Models;

/// <summary> 
/// The notification code for AppConfiguration background service.
/// </summary>
public enum AppConfigurationNotificationCodeDM
{
    /// <summary>
    /// The document source error occurred
    /// </summary>
    IdaDocumentSourceError,

    /// <summary>
    /// The user management APIs error occurred
    /// </summary>
    UserManagementError,

    /// <summary>
    /// Failed to receive app settings
    /// </summary>
    RemoteAppSettingsRetrievalFailed,

    /// <summary>
    /// The IDA document sources are updated
    /// </summary>
    IdaDocumentSourcesUpdated,

    /// <summary>
    /// Entra groups imported successfully
    /// </summary>
    EntraGroupsImported
}
