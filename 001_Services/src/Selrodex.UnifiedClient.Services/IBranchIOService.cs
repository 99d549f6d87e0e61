/*
 * Reports whether the Branch feature is enabled and exposes the current BranchSession.
 */
using Selrodex.UnifiedClient.PlatformInterfaces.Models.Branch;

namespace Selrodex.UnifiedClient.Services;

public interface IBranchIOService : IServiceBase
{
    bool BranchFeatureEnabled { get; }

    BranchSession BranchSession { get; }
}
