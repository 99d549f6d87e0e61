/*
 * Platform abstraction that reports the device's current position as a GeoCoordinate.
 */
namespace Selrodex.UnifiedClient.PlatformInterfaces;

public interface ILocationProvider
{
    Task<GeoCoordinate> GetCurrentLocationAsync();
}
