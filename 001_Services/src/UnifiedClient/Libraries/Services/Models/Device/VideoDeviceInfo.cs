/*
 * Immutable-style value naming a video device, its type and its facing.
 */
namespace Selrodex.UnifiedClient.Services.Models.Call;

public record struct VideoDeviceInfo(VideoDeviceType DeviceType, string Id, string Name, string Facing);
