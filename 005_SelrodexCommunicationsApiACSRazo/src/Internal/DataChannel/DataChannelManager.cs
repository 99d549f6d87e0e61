/*
 * Connects a JavaScript call's data-channel feature to .NET. InitializeAsync fetches the feature
 * and registers OnDataChannelReceiverCreated for new incoming channels. Each new channel is
 * wrapped in a DataChannelReceiver that feeds messages back through OnMessageReady. Outgoing
 * messages and participant lists go through senders created on first use and cached by channel id.
 * One semaphore serializes initialization, sending, participant changes and receiver creation,
 * while a separate lock guards the per-channel handler sets.
 */
using CommunityToolkit.Diagnostics;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.DataChannel;

internal class DataChannelManager : IDataChannel, IAsyncDisposable
{
    /// <summary>
    /// Entries are added only by CreateDataChannelSenderAsync and disposed only in
    /// DisposeAsyncCore.
    /// </summary>
    private readonly Dictionary<int, DataChannelSender> _dataChannelSenders = new();
    /// <summary>
    /// A HashSet per channel, so registering the same delegate twice for a channel stores it once.
    /// </summary>
    private readonly Dictionary<int, HashSet<EventHandler<DataChannelMessageReadyEventArgs>>> _messageReadyHandlers = new();
    private readonly object _messageReadyHandlersLockObj = new();
    private readonly ILogger _logger;
    /// <summary>
    /// Count-1 semaphore used as an async mutex, because a lock statement cannot span an await.
    /// </summary>
    private readonly SemaphoreSlim _objLock;
    private readonly AcsModule _acsModule;
    private readonly IJSObjectReference _jsCall;
    private readonly DotNetObjectReference<DataChannelManager> _thisDotNetRef;
    /// <summary>
    /// Cancelled on disposal to stop background send retries that are still running.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource;
    private IJSObjectReference? _jsDataChannelFeature;
    private IJSObjectReference? _jsDataChannelReceiverCreatedCallback;
    private bool _initialized;
    private bool _disposed;

    static readonly TimeSpan SendMessageRetryInterval = TimeSpan.FromSeconds(1);
    static readonly int SendMessageMaxRetryAttempts = 3;

    public DataChannelManager(AcsModule acsModule, IJSObjectReference jsCall)
    {
        _logger = Static.Logging.LoggerFactory.CreateLogger<DataChannelManager>();
        _objLock = new(1, 1);
        _acsModule = acsModule;
        _jsCall = jsCall;
        _thisDotNetRef = DotNetObjectReference.Create(this);
        _cancellationTokenSource = new CancellationTokenSource();
    }

    public async ValueTask DisposeAsync()
    {
        await DisposeAsyncCore().ConfigureAwait(false);
        GC.SuppressFinalize(this);
    }
    protected virtual async ValueTask DisposeAsyncCore()
    {
        if (!_disposed)
        {
            // Cancelling first ends pending retry loops before their senders are disposed below.
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
            _messageReadyHandlers.Clear();

            foreach(var sender in _dataChannelSenders.Values)
            {
                await sender.DisposeAsync().ConfigureAwait(false);
            }
            _dataChannelSenders.Clear();

            if (_jsDataChannelFeature is not null)
            {
                if (_jsDataChannelReceiverCreatedCallback is not null)
                {
                    // The callback is unregistered from the JS feature before its reference is
                    // released, so JS no longer holds a handle that calls into this object.
                    await _acsModule.RemoveCallbackAsync(_jsDataChannelFeature, "dataChannelReceiverCreated", _jsDataChannelReceiverCreatedCallback);
                    await _jsDataChannelReceiverCreatedCallback.DisposeAsync().ConfigureAwait(false);
                    _jsDataChannelReceiverCreatedCallback = null;
                }

                await _jsDataChannelFeature.InvokeVoidAsync("dispose").ConfigureAwait(false);
                await _jsDataChannelFeature.DisposeAsync().ConfigureAwait(false);
                _jsDataChannelFeature = null;
            }

            _thisDotNetRef.Dispose();
            _disposed = true;
        }
    }

    /// <summary>
    /// Work is done under the semaphore and guarded by _initialized, so repeated or concurrent
    /// calls fetch the feature and register the callback once. Until this completes,
    /// SendMessageAsync and SetParticipantsAsync do nothing.
    /// </summary>
    public async Task InitializeAsync()
    {
        try
        {
            await _objLock.WaitAsync();
            if (!_initialized)
            {
                _jsDataChannelFeature = await _acsModule.InvokeAsync<IJSObjectReference>("getDataChannelFeature", _jsCall);
                _jsDataChannelReceiverCreatedCallback = await _acsModule.AddCallbackAsync<DataChannelManager>(_jsDataChannelFeature, "dataChannelReceiverCreated",
                    _thisDotNetRef, nameof(OnDataChannelReceiverCreated), false);

                _initialized = true;
            }
        }
        finally
        {
            _objLock.Release();
        }
    }

    /// <summary>
    /// The set is looked up or created inside the lock, so two threads adding the first handler for
    /// a channel share one set.
    /// </summary>
    public void RegisterMessageReadyEventHandlerForChannelId(int channelId, EventHandler<DataChannelMessageReadyEventArgs> handler)
    {
        HashSet<EventHandler<DataChannelMessageReadyEventArgs>>? eventHandlers = null;
        lock (_messageReadyHandlersLockObj)
        {
            if (_messageReadyHandlers.TryGetValue(channelId, out var handlers))
            {
                eventHandlers = handlers;
            }
            if (eventHandlers is null)
            {
                eventHandlers = new();
                _messageReadyHandlers[channelId] = eventHandlers;
            }
            eventHandlers.Add(handler);
        }
    }

    /// <summary>
    /// Removing an unknown handler or channel does nothing. Emptied sets stay in the dictionary.
    /// </summary>
    public void UnregisterMessageReadyEventHandlerForChannelId(int channelId, EventHandler<DataChannelMessageReadyEventArgs> handler)
    {
        lock (_messageReadyHandlersLockObj)
        {
            if (_messageReadyHandlers.TryGetValue(channelId, out var eventHandlers))
            {
                eventHandlers.Remove(handler);
            }
        }
    }

    /// <summary>
    /// Returns once the sender exists and the send has started, not when the message is delivered.
    /// Calls made before initialization or after disposal drop the message silently.
    /// </summary>
    public async Task SendMessageAsync(int channelId, string message)
    {
        try
        {
            await _objLock.WaitAsync();
            if (!_disposed && _initialized)
            {
                var dataChannelSender = await CreateDataChannelSenderAsync(channelId);
                if (dataChannelSender is not null)
                {
                    // The send is not awaited, so the semaphore is released without waiting for
                    // retries.
                    _ = SendMessageInternalAsync(dataChannelSender, message, _cancellationTokenSource.Token);
                }
            }
        }
        finally
        {
            _objLock.Release();
        }
    }

    public async Task SetParticipantsAsync(int channelId, CommunicationIdentifier[] userIds)
    {
        try
        {
            await _objLock.WaitAsync();
            if (!_disposed && _initialized)
            {
                var dataChannelSender = await CreateDataChannelSenderAsync(channelId);
                if (dataChannelSender is not null)
                {
                    await dataChannelSender.SetParticipantsAsync(userIds);
                }
            }
        }
        finally
        {
            _objLock.Release();
        }
    }

    /// <summary>
    /// Called from JS for each new incoming channel. The receiver is initialized under the
    /// semaphore, which also drains any messages already waiting. The manager keeps no reference to
    /// it, and the receiver disposes itself when JS reports a close.
    /// </summary>
    [JSInvokable]
    public async Task OnDataChannelReceiverCreated(IJSObjectReference jsDataChannelReceiver)
    {
        try
        {
            await _objLock.WaitAsync();
            if (_disposed)
            {
                return;
            }

            var dataChannelReceiver = new DataChannelReceiver(this, _acsModule, jsDataChannelReceiver);
            await dataChannelReceiver.InitializeAsync();
        }
        finally
        {
            _objLock.Release();
        }
    }

    public event EventHandler<DataChannelMessageReadyEventArgs>? MessageReady;

    /// <summary>
    /// Channel handlers run on a copy of the set while the lock is held, so a handler may register
    /// or unregister handlers on the same thread without breaking the loop. MessageReady then fires
    /// outside the lock for every channel.
    /// </summary>
    internal void OnMessageReady(int channelId, string senderId, string message)
    {
        var ea = new DataChannelMessageReadyEventArgs(channelId, senderId, message);
        lock (_messageReadyHandlersLockObj)
        {
            if (_messageReadyHandlers.TryGetValue(channelId, out var messageReadyHandlers) && messageReadyHandlers is not null)
            {
                foreach (var handler in new List<EventHandler<DataChannelMessageReadyEventArgs>>(messageReadyHandlers))
                {
                    handler(this, ea);
                }
            }
        }
        MessageReady?.Invoke(this, ea);
    }

    /// <summary>
    /// The wait is the interval times the attempt number. With one second and three retries, a send
    /// that keeps failing is tried four times, with waits of 1 s, 2 s and 3 s between tries.
    /// </summary>
    private async Task SendMessageInternalAsync(DataChannelSender dataChannelSender, string message, CancellationToken cancellationToken)
    {
        int retryAttempts = 0;
        var success = false;
        // Only JSException leads to a retry. Any other exception ends this background task.
        while (!success && retryAttempts <= SendMessageMaxRetryAttempts && !cancellationToken.IsCancellationRequested)
        {
            try
            {
                await dataChannelSender.SendMessageAsync(message);
                success = true;
            }
            catch (JSException)
            {
                retryAttempts++;
                if (retryAttempts <= SendMessageMaxRetryAttempts)
                {
                    // If disposal cancels the token during this wait, Task.Delay throws and the
                    // loop ends without logging.
                    await Task.Delay(SendMessageRetryInterval * retryAttempts, cancellationToken);
                }
            }
        }

        // Logs only when the retries ran out, not when the loop stopped because of cancellation.
        if (retryAttempts > SendMessageMaxRetryAttempts && !cancellationToken.IsCancellationRequested)
        {
            _logger.LogError("SendMessageInternalAsync: Max retry attempts reached. Failed to send message.");
        }
    }

    /// <summary>
    /// Returns the cached sender or creates, initializes and caches a new one, and returns null if
    /// the feature has not been fetched. Callers hold _objLock, so two calls for one channel cannot
    /// both reach Add, which would throw on the duplicate key.
    /// </summary>
    private async Task<DataChannelSender?> CreateDataChannelSenderAsync(int channelId)
    {
        DataChannelSender? dataChannelSender = null;
        if (_jsDataChannelFeature is not null)
        {
            if (_dataChannelSenders.TryGetValue(channelId, out var existing))
            {
                dataChannelSender = existing;
            }
            else
            {
                var jsDataChannelSender = await _jsDataChannelFeature.InvokeAsync<IJSObjectReference>("createDataChannelSender", new
                {
                    channelId = channelId,
                });
                dataChannelSender = new DataChannelSender(_acsModule, jsDataChannelSender);
                await dataChannelSender.InitializeAsync();
                _dataChannelSenders.Add(channelId, dataChannelSender);
            }
        }
        return dataChannelSender;
    }
}
