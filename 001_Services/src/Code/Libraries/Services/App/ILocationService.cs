/*
 * Declares a single async call that returns the current GeoCoordinate.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services
{
    public interface ILocationService
    {
        Task<GeoCoordinate> GetCurrentLocationAsync();
    }
}
