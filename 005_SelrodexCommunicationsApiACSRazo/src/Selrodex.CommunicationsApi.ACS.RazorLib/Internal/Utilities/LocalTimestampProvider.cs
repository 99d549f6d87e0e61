/*
 * Timestamp provider that reads the local system clock in UTC and offers no synchronization:
 * SynchronizationEnabled is false and SynchronizeAsync only logs a warning.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;
using Microsoft.Extensions.Logging;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Utilities;

internal class LocalTimestampProvider : ITimestampProvider
{
    private readonly ILogger _logger;

    public bool SynchronizationEnabled { get; } = false;

    public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;

    public LocalTimestampProvider()
    {
        _logger = Logging.LoggerFactory.CreateLogger<LocalTimestampProvider>();
    }

    /// <summary>
    /// Completes at once and ignores the cancellation token, since no work is done.
    /// </summary>
    public Task SynchronizeAsync(CancellationToken cancellationToken)
    {
        _logger.LogWarning("LocalTimestampProvider does not support synchronization.");

        return Task.CompletedTask;
    }
}
