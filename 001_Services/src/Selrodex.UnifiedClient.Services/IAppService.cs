/*
 * Exposes a nullable query NameValueCollection and navigation state setup.
 */
using System.Collections.Specialized;

namespace Selrodex.UnifiedClient.Services;

public interface IAppService : IServiceBase
{
    NameValueCollection? Query { get; }

    void ConfigureNavigationState(string navPath);
}
