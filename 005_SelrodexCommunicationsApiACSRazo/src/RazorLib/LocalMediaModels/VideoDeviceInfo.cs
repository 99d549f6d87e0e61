/*
 * Immutable value that describes a video device by its type, id and name.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public readonly record struct VideoDeviceInfo(VideoDeviceType DeviceType, string Id, string Name);
