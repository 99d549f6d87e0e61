namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Result object of the <see cref="DeviceManager.AskForPermissionAsync"/>.
    /// </summary>
    public readonly record struct DevicePermissionResult(bool Audio, bool Video);
}
