namespace Selrodex.CommunicationsApi.ACS.RazorLib;

/// <summary>
/// Represents the camera camera flash state.
/// </summary>
public enum CameraFlash
{
    /// <summary>
    /// Flash disabled.
    /// </summary>
    Disabled = 0,

    /// <summary>
    /// Flash automatic mode.
    /// </summary>
    Auto = 1
}
