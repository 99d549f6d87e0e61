namespace Selrodex.UnifiedClient.PlatformInterfaces.Shared;

/// <summary>Base of platform services that finish setting up asynchronously.</summary>
public abstract class PlatformServiceBase
{
    public Task Initialization { get; protected set; } = Task.CompletedTask;
}
