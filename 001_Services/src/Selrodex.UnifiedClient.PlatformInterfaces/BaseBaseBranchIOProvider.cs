using Microsoft.Extensions.Configuration;
using Selrodex.UnifiedClient.PlatformInterfaces.Shared;

namespace Selrodex.UnifiedClient.PlatformInterfaces;

/// <summary>Base of the platforms' Branch providers: reads the Branch key from configuration.</summary>
public abstract class BaseBaseBranchIOProvider : PlatformServiceBase
{
    protected readonly string? _branchKey;

    protected BaseBaseBranchIOProvider(IConfiguration configuration)
    {
        _branchKey = configuration["UnifiedClient:BranchIO:Key"];
    }
}
