namespace Selrodex.UnifiedClient.Services;

public interface IApplicationInsightsService : IServiceBase
{
}
