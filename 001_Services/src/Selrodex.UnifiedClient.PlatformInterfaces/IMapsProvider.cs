/*
 * Platform abstraction that opens a map showing the given location text.
 */
namespace Selrodex.UnifiedClient.PlatformInterfaces;

public interface IMapsProvider
{
    Task OpenMapAsync(string location);
}
