/*
 * Adapts the ILogger contract to IApplicationInsightsService: every entry, at any level, is
 * forwarded with the logger's name, state, exception and formatter, and scopes carry nothing.
 */
using Microsoft.Extensions.Logging;

namespace Selrodex.UnifiedClient.Services;

public class ApplicationInsightsLogger : ILogger
{
    private readonly string _name;
    private readonly IApplicationInsightsService _applicationInsightsService;

    public ApplicationInsightsLogger(string name, IApplicationInsightsService applicationInsightsService)
    {
        _name = name;
        _applicationInsightsService = applicationInsightsService;
    }

    /// <summary>
    /// Returning null is allowed here; callers' using blocks over BeginScope then have nothing to
    /// dispose, and no scope data reaches the service.
    /// </summary>
    public IDisposable? BeginScope<TState>(TState state) => null;

    public void Log<TState>(
        LogLevel logLevel,
        EventId eventId,
        TState state,
        Exception? exception,
        Func<TState, Exception?, string> formatter)
    {
        if (IsEnabled(logLevel))
        {
            _applicationInsightsService.Log(_name, logLevel, state, exception, formatter);
        }
    }

    public bool IsEnabled(LogLevel logLevel)
    {
        // Always true, so Log forwards entries of every level, Trace and Debug included.
        return true;
    }
}
