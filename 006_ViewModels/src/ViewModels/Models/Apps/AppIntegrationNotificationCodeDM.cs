namespace Selrodex.UnifiedClient.ViewModels.Models.Apps;

/// <summary> 
/// The AppIntegration notification code.
/// </summary>
public enum AppIntegrationNotificationCodeDM
{
    /// <summary>
    /// A generic error occurred
    /// </summary>
    GenericError,

    /// <summary>
    /// An auth error occurred saving the file
    /// </summary>
    AuthorizationError,

    /// <summary>
    /// An error occurred retrieving the file
    /// </summary>
    ErrorGettingFile
}
