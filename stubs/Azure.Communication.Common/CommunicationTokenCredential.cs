// Stand-in for the Azure.Communication.Common package: holds an ACS access token and renews it through the caller's refresher.
using System.Text;
using System.Text.Json;
using Azure.Core;

namespace Azure.Communication;

public sealed class CommunicationTokenRefreshOptions
{
    public CommunicationTokenRefreshOptions(bool refreshProactively, Func<CancellationToken, string> tokenRefresher)
    {
        RefreshProactively = refreshProactively;
        TokenRefresher = tokenRefresher ?? throw new ArgumentNullException(nameof(tokenRefresher));
    }

    internal bool RefreshProactively { get; }
    internal Func<CancellationToken, string> TokenRefresher { get; }
    public Func<CancellationToken, ValueTask<string>>? AsyncTokenRefresher { get; set; }
    public string? InitialToken { get; set; }
}

public sealed class CommunicationTokenCredential : IDisposable
{
    private static readonly TimeSpan ProactiveRefreshWindow = TimeSpan.FromMinutes(10);
    private readonly CommunicationTokenRefreshOptions _options;
    private readonly SemaphoreSlim _lock = new(1, 1);
    private AccessToken? _token;

    /// <summary>
    /// The library also has a constructor taking a fixed token string; this stub has only this
    /// options constructor.
    /// </summary>
    public CommunicationTokenCredential(CommunicationTokenRefreshOptions options)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        if (!string.IsNullOrEmpty(options.InitialToken))
            _token = Parse(options.InitialToken);
    }

    public async ValueTask<AccessToken> GetTokenAsync(CancellationToken cancellationToken = default)
    {
        await _lock.WaitAsync(cancellationToken);
        try
        {
            var window = _options.RefreshProactively ? ProactiveRefreshWindow : TimeSpan.Zero;
            // In this stub a refresh happens only here, when a token is requested. The library's
            // proactive mode schedules a background refresh before expiry instead.
            if (_token is not { } token || token.ExpiresOn - window <= DateTimeOffset.UtcNow)
            {
                var refreshed = _options.AsyncTokenRefresher is { } refresher
                    ? await refresher(cancellationToken)
                    : _options.TokenRefresher(cancellationToken);
                _token = Parse(refreshed);
            }

            return _token.Value;
        }
        finally
        {
            _lock.Release();
        }
    }

    public void Dispose() => _lock.Dispose();

    private static AccessToken Parse(string token)
    {
        var expiresOn = DateTimeOffset.MaxValue;
        var parts = token.Split('.');
        if (parts.Length == 3)
        {
            var payload = parts[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            using var json = JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
            if (json.RootElement.TryGetProperty("exp", out var exp))
                expiresOn = DateTimeOffset.FromUnixTimeSeconds(exp.GetInt64());
        }

        return new AccessToken(token, expiresOn);
    }
}
