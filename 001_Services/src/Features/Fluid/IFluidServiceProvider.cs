/*
 * Contract for creating a shared map container, or getting an existing one by container id, on
 * behalf of a user name and id; both complete asynchronously.
 */
using Selrodex.UnifiedClient.Utility.Notification;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services;
/// <summary>
/// Fluid Service
/// </summary>
public interface IFluidServiceProvider : IServiceBase<FluidNotificationCode>
{
    Task<ISharedMapContainer> CreateSharedMapContainerAsync(string userName, string userId);
    Task<ISharedMapContainer> GetSharedMapContainerAsync(string userName, string userId, string containerId);
}
