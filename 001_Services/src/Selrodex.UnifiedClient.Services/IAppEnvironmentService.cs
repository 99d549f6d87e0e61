/*
 * Exposes the current back-end environment value and an async method to switch it.
 */
using Selrodex.UnifiedClient.Utility.AppEnvironment;

namespace Selrodex.UnifiedClient.Services;

public interface IAppEnvironmentService : IServiceBase
{
    AppEnvironmentHelper.AppEnvironment AppEnvironment { get; }

    Task UpdateAppEnvironmentAsync(AppEnvironmentHelper.AppEnvironment appEnvironment);
}
