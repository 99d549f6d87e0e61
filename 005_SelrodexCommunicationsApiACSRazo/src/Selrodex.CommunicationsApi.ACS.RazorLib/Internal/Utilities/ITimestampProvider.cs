/*
 * Supplies the current UTC time, with an asynchronous synchronization step and a flag reporting
 * whether synchronization is enabled.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Utilities;

public interface ITimestampProvider
{
    bool SynchronizationEnabled { get; }

    DateTimeOffset UtcNow { get; }

    Task SynchronizeAsync(CancellationToken cancellationToken);
}
