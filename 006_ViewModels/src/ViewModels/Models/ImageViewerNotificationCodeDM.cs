namespace Selrodex.UnifiedClient.ViewModels.Models;

/// <summary>
/// The notification code for the Image Viewer page.
/// </summary>
public enum ImageViewerNotificationCodeDM
{
    /// <summary>
    /// Generic success code
    /// </summary>
    Success,

    /// <summary>
    /// The filename contained an illegal whitespace character
    /// </summary>
    InvalidWhiteSpace,

    /// <summary>
    /// The filename contained an invalid character
    /// </summary>
    InvalidCharacter
}
