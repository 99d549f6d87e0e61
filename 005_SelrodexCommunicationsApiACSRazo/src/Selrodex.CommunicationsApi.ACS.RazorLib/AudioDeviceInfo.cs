namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public record AudioDeviceInfo(AudioDeviceType DeviceType, string Id, bool IsSystemDefault, string Name);
