/*
 * Camera entry for the view layer whose identity is DeviceId alone: equality and hashing use it,
 * while DisplayName and ToString show Id.
 */
namespace Selrodex.UnifiedClient.ViewModels;
public class JSCameraInfoDM
{
    public string Id { get; set; } = string.Empty;
    public string DeviceId { get; set; } = string.Empty;
    public string DisplayName => Id;

    public JSCameraInfoDM()
    {

    }

    public JSCameraInfoDM(string id, string deviceId)
    {
        Id = id;
        DeviceId = deviceId;
    }

    /// <summary>
    /// A null or non-camera obj yields null here, so it counts as equal when DeviceId is null.
    /// </summary>
    public override bool Equals(object? obj) => (obj as JSCameraInfoDM)?.DeviceId == DeviceId;

    public override int GetHashCode() => DeviceId?.GetHashCode() ?? 0;

    public override string ToString()
    {
        return Id;
    }

}
