/*
 * Immutable value describing one audio device: its type, identifier, display name and whether it
 * is the system default.
 */
namespace Selrodex.UnifiedClient.Services.Models.Call;

public readonly record struct AudioDeviceInfo(
    AudioDeviceType DeviceType,
    string Id,
    bool IsSystemDefault,
    string Name);
