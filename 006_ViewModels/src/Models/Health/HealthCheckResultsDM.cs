/*
 * Describes health check outcomes, singly and as a named collection. Both start Unhealthy, and the
 * collection's result list is nullable with no default, so it can be null.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models.Health;

public class HealthCheckResultDM
{
    public string Name { get; set; } = String.Empty;
    public string Description { get; set; } = String.Empty;
    public HealthStatus Status { get; set; } = HealthStatus.Unhealthy;
    public List<string> Tags { get; set; } = [];
}

public class HealthCheckResultsCollectionDM
{
    public string Name { get; set; } = String.Empty;
    public HealthStatus Status { get; set; } = HealthStatus.Unhealthy;
    public List<HealthCheckResultDM>? HealthCheckResults { get; set; }
}
