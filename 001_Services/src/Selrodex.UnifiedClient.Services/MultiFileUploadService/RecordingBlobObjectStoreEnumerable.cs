/*
 * Exposes recording data held by a JavaScript object as an async sequence of byte arrays. Each
 * item costs one getNextRecordingData call, and a null result ends the sequence. A JS error is
 * logged and rethrown to the consumer. Disposal releases the JS object reference and clears
 * RecordingId.
 */
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.Services;

public class RecordingBlobObjectStoreEnumerable : IAsyncEnumerable<byte[]>, IAsyncDisposable
{
    private readonly ILogger _logger;

    public IJSObjectReference JSRecordingBlobObjectStoreEnumerable { get; private set; }

    public string RecordingId { get; private set; }

    public RecordingBlobObjectStoreEnumerable(IJSObjectReference jsRecordingBlobObjectStoreEnumerable, string recordingId, ILoggerFactory loggerFactory)
    {
        JSRecordingBlobObjectStoreEnumerable = jsRecordingBlobObjectStoreEnumerable;
        RecordingId = recordingId;
        _logger = loggerFactory.CreateLogger<RecordingBlobObjectStoreEnumerable>();
    }

    public async IAsyncEnumerator<byte[]> GetAsyncEnumerator(CancellationToken cancellationToken = default)
    {
        bool doLoop = true;
        while (doLoop)
        {
            byte[]? item = null;

            try
            {
                // The cancellationToken is not passed to the call, so cancelling does not
                // interrupt an interop call already waiting.
                item = await this.JSRecordingBlobObjectStoreEnumerable.InvokeAsync<byte[]>("getNextRecordingData");
            }
            catch (Microsoft.JSInterop.JSException ex)
            {
                _logger.LogError(ex, "Exception in GetAsyncEnumerator");
                doLoop = false;
                // Rethrown after logging, so the consumer's await foreach fails with the
                // JSException; setting doLoop beforehand has no effect on this path.
                throw;
            }

            // Null marks the end of the data; continue goes back to the loop test, which now
            // exits.
            if (item is null)
            {
                doLoop = false;
                continue;
            }

            yield return item;
        }
    }

    public async ValueTask DisposeAsync()
    {
        await DisposeAsyncCore().ConfigureAwait(false);
        GC.SuppressFinalize(this);
    }

    protected virtual async ValueTask DisposeAsyncCore()
    {
        await this.JSRecordingBlobObjectStoreEnumerable.DisposeAsync().ConfigureAwait(false);
        // Cleared after disposal; the JS reference itself is not nulled, so a later enumeration
        // would call a disposed object.
        RecordingId = string.Empty;
    }
}
