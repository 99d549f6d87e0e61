using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace Selrodex.UnifiedClient.Services.Services;

/// <summary>
/// ILoggerProvider for Application Insights. Used to create ILoggers for .NET MAUI.
/// </summary>
[ProviderAlias("ApplicationInsights")]
public class ApplicationInsightsLoggerProvider : ILoggerProvider
{
    private readonly IApplicationInsightsService _applicationInsightsService;
    /// <summary>
    /// Concurrent dictionary of loggers.
    /// </summary>
    private readonly ConcurrentDictionary<string, ApplicationInsightsLogger> _loggers = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Instantiate a new ApplicationInsightsLoggerProvider.
    /// </summary>
    /// <param name="applicationInsightsService"></param>
    public ApplicationInsightsLoggerProvider(IApplicationInsightsService applicationInsightsService)
    {
        _applicationInsightsService = applicationInsightsService;
    }
    
    /// <summary>
    /// Create an Application Insights Logger from the given category name.
    /// </summary>
    /// <param name="categoryName"></param>
    /// <returns></returns>
    public ILogger CreateLogger(string categoryName) => _loggers.GetOrAdd(categoryName, name => new ApplicationInsightsLogger(categoryName, _applicationInsightsService));
    
    /// <summary>
    /// Dispose the logger provider.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }
}
