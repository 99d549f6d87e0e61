namespace Selrodex.UnifiedClient.PlatformInterfaces;

/// <summary>Measuring in the camera view, where the device supports it.</summary>
public interface IMeasurementService
{
    bool IsAvailable { get; }
}
