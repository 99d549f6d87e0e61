using Selrodex.UnifiedClient.Utility;

namespace Selrodex.UnifiedClient.ViewModels.Models.Camera;

/// <summary>
/// Data Model of the CameraFlash enum
/// <see cref="CameraFlash"/>
/// </summary>
public enum CameraFlashDM
{
    Disabled,
    Auto
}
