namespace Selrodex.UnifiedClient.ViewModels.Models.Health;

/// <summary>
/// The <see cref="HealthStatus"/> enum provides possible status values of an IDA.
/// </summary>
public enum HealthStatus
{
    Degraded,
    Healthy,
    Unhealthy
}
