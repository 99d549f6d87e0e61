/*
 * Holds one process-wide logger factory that internal classes read when they create their loggers.
 * Until Initialize replaces it, the placeholder factory throws NotImplementedException, so those
 * classes must be constructed only after Initialize runs.
 */
using Microsoft.Extensions.Logging;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;

internal static class Logging
{
    public static void Initialize(ILoggerFactory loggerFactory)
    {
        LoggerFactory = loggerFactory;
    }
    public static ILoggerFactory LoggerFactory { get; private set; } = new UninitializedLoggerFactory();

    private sealed class UninitializedLoggerFactory : ILoggerFactory
    {
        public void AddProvider(ILoggerProvider provider)
        {
            throw new NotImplementedException();
        }

        public ILogger CreateLogger(string categoryName)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }
    }
}
