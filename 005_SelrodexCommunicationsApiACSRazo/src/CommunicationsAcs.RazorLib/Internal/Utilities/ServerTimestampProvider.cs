/*
 * Offers a UTC clock corrected toward a server clock. SynchronizeAsync posts to the configured
 * URI, parses the response body as a timestamp and stores its difference from the local clock,
 * which UtcNow adds to local time. A failed or cancelled request keeps the previous offset, which
 * starts at zero.
 */
using System.Diagnostics;

using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Utilities;

internal class ServerTimestampProvider
    : ITimestampProvider
{
    private readonly ILogger _logger = Logging.LoggerFactory.CreateLogger<ServerTimestampProvider>();
    private readonly HttpClient _httpClient;
    private readonly string _requestUri;

    public DateTimeOffset UtcNow => DateTimeOffset.UtcNow + _offset;
    public bool SynchronizationEnabled { get; } = true;

    TimeSpan _offset = TimeSpan.Zero;

    public ServerTimestampProvider(HttpClient httpClient, string requestUri)
    {
        _httpClient = httpClient;
        _requestUri = requestUri;
    }

    public async Task SynchronizeAsync(CancellationToken cancellationToken)
    {
        _offset = await CalculateOffsetAsync(cancellationToken) ?? _offset;
    }

    async Task<TimeSpan?> CalculateOffsetAsync(CancellationToken cancellationToken)
    {
        TimeSpan? offset = default;
        var localUtcTimestamp = DateTimeOffset.UtcNow;
        var stopwatch = Stopwatch.StartNew();
        DateTimeOffset? referenceUtcTimestamp = await GetUtcTimestampAsync(cancellationToken);
        stopwatch.Stop();
        if (referenceUtcTimestamp != null)
        {
            var estimatedLatency = stopwatch.Elapsed;
            // Assumes the server stamped its time halfway through the round trip. Example: a
            // request sent at local time T that takes 200 ms and returns T+5.1 s gives an
            // estimated local time of T+0.1 s and an offset of 5 s.
            var estimatedLocalUtcTimestamp = localUtcTimestamp + estimatedLatency * 0.5;
            offset = referenceUtcTimestamp.Value - estimatedLocalUtcTimestamp;
            _logger.LogDebug("Local Timestamp: {localUtc}, Server Timestamp: {referenceUtc}, " +
                "Estimated Latency: {latency}, Adjusted Local Timestamp: {adjustedLocalUtc}, Calculated Offset: {offset}",
                localUtcTimestamp, referenceUtcTimestamp, estimatedLatency * 0.5, estimatedLocalUtcTimestamp, offset);
        }

        return offset;
    }

    async Task<DateTimeOffset?> GetUtcTimestampAsync(CancellationToken cancellationToken)
    {
        DateTimeOffset? utcTimestamp = default;
        try
        {
            using HttpResponseMessage result = await _httpClient.PostAsync(_requestUri, null, cancellationToken);
            result.EnsureSuccessStatusCode();
            string utcString = await result.Content.ReadAsStringAsync(cancellationToken);
            utcTimestamp = DateTimeOffset.Parse(utcString);
        }
        catch (Exception ex)
        {
            // Any failure, including cancellation, an unsuccessful status or unparseable text, is
            // logged and becomes null.
            _logger.LogError(ex, "Exception in GetUtcTimestampAsync");
        }
        return utcTimestamp;
    }
}
