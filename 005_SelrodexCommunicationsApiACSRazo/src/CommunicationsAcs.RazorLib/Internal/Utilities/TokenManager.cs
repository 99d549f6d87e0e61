/*
 * Keeps an authorization token current. StartAsync fetches one from the provider when the public
 * field is blank, then starts a background loop that fetches a new token after each renew
 * duration, stores it and raises TokenRenewed. StartAsync and StopAsync are serialized by one
 * semaphore, and StartAsync returns whether the loop is running. A failed renewal stops the
 * manager through StopAsync, after which StartAsync can start it again.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Utilities;
internal class TokenManager
    : IDisposable
{
    private readonly ILogger _logger = Static.Logging.LoggerFactory.CreateLogger<TokenManager>();

    private readonly TimeSpan _renewTokenDuration;
    private readonly ITokenProvider _tokenProvider;
    private CancellationTokenSource? _cancellationTokenSource;
    private bool _isRunning;
    private bool _disposed;

    public event EventHandler? TokenRenewed;
    /// <summary>
    /// Written by the background loop without taking _objLock; after StopAsync it keeps the last
    /// token.
    /// </summary>
    public string AuthorizationToken = string.Empty;

    private static readonly int GetTokenMaxRetryAttempts = 2;
    readonly SemaphoreSlim _objLock = new SemaphoreSlim(1, 1);

    public TokenManager(ITokenProvider tokenProvider, TimeSpan renewTokenDuration)
    {
        _renewTokenDuration = renewTokenDuration;
        _tokenProvider = tokenProvider;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cancellationTokenSource?.Cancel();
                _cancellationTokenSource?.Dispose();
            }
            _disposed = true;
        }
    }

    public async Task<bool> StartAsync()
    {
        try
        {
            await _objLock.WaitAsync();
            // A second StartAsync while running does nothing and returns true.
            if (!_isRunning)
            {
                _cancellationTokenSource = new CancellationTokenSource();
                try
                {
                    // An existing token is kept, so a restart skips the first fetch and fetches
                    // again only after a full renew duration.
                    if (string.IsNullOrWhiteSpace(AuthorizationToken))
                        AuthorizationToken = await GetTokenAsync(_cancellationTokenSource.Token);
                    // The returned task is not awaited; the loop runs on the thread pool until its
                    // token is cancelled.
                    StartTokenRenewTask(_cancellationTokenSource.Token);
                    _isRunning = true;
                }
                catch (TaskCanceledException)
                { }// Do nothing, we are shutting down.
                catch (HttpRequestException ex)
                {
                    _logger.LogError(ex, "Exception in StartAsync");
                }
                // When the first fetch failed, the source is cancelled and dropped so a later
                // StartAsync begins with a fresh one, and false is returned.
                if (!_isRunning)
                {
                    _cancellationTokenSource.Cancel();
                    _cancellationTokenSource.Dispose();
                    _cancellationTokenSource = null;
                }
            }
        }
        finally
        {
            _objLock.Release();
        }
        return _isRunning;
    }

    public async Task StopAsync()
    {
        try
        {
            await _objLock.WaitAsync();
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;
            }
            _isRunning = false;
        }
        finally
        {
            _objLock.Release();
        }
    }

    private Task StartTokenRenewTask(CancellationToken cancellationToken)
    {
        return Task.Run(async () =>
        {
            // Each iteration waits first; cancelling during the delay throws
            // TaskCanceledException, which ends the loop quietly.
            while (!cancellationToken.IsCancellationRequested)
            {
                bool successOrCancelled = false;
                try
                {
                    await Task.Delay(_renewTokenDuration, cancellationToken);
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        string token = await GetTokenAsync(cancellationToken);
                        AuthorizationToken = token;
                        successOrCancelled = true;
                        // If cancellation arrived during the fetch, the new token is still stored
                        // but no event is raised.
                        if (!cancellationToken.IsCancellationRequested)
                            (TokenRenewed)?.Invoke(this, EventArgs.Empty);
                    }
                }
                catch (TaskCanceledException)
                {
                    successOrCancelled = true; // Do nothing, we are shutting down.
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Exception in StartTokenRenewTask");
                }
                finally
                {
                    // On any other failure StopAsync cancels this loop's token, so the while
                    // condition ends the loop.
                    if (!successOrCancelled)
                    {
                        await StopAsync();
                    }
                }
            }
        }, cancellationToken);
    }

    private async Task<string> GetTokenAsync(CancellationToken cancellationToken)
    {
        int retryCount = 0;
        do
        {
            try
            {
                return await _tokenProvider.GetTokenAsync(cancellationToken);
            }
            catch (TaskCanceledException)
            {
                // Do nothing, we are shutting down.
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Exception in GetTokenAsync");
            }
            retryCount++;
        } while (!cancellationToken.IsCancellationRequested && retryCount < GetTokenMaxRetryAttempts);
        cancellationToken.ThrowIfCancellationRequested();
        throw new HttpRequestException($"Failed to retrieve token after {GetTokenMaxRetryAttempts} attempts.");
    }
}
