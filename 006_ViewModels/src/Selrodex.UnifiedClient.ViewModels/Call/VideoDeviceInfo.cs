/*
 * Mutable video device description: type, id, name and facing.
 */
namespace Selrodex.UnifiedClient.ViewModels.Call;

public record struct VideoDeviceInfo(VideoDeviceType DeviceType, string Id, string Name, string Facing)
{
}
