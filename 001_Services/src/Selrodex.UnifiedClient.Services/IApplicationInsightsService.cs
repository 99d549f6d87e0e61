/*
 * Takes ILogger-style logging arguments, without an event ID, plus the logger's name.
 */
using Microsoft.Extensions.Logging;

namespace Selrodex.UnifiedClient.Services;

public interface IApplicationInsightsService : IServiceBase
{
    void Log<TState>(string loggerName, LogLevel logLevel, TState state, Exception? exception, Func<TState, Exception?, string> formatter);
}
