/*
 * Wraps one incoming JS data-channel receiver. InitializeAsync reads its channel id and sender
 * identifier, registers messageReady and close callbacks, and then drains waiting messages. Each
 * message is read as bytes, decoded as UTF-8 and passed to the manager's OnMessageReady. A close
 * from JS disposes the receiver, which unregisters its callbacks and releases its JS references.
 */
using CommunityToolkit.Diagnostics;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using System.Text;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.DataChannel;

internal class DataChannelReceiver : IAsyncDisposable
{
    /// <summary>
    /// Callback handles keyed by event name, so disposal can unregister each one from the receiver
    /// before releasing it.
    /// </summary>
    private readonly Dictionary<string, IJSObjectReference> _jsCallbacks = new();
    private readonly ILogger _logger;
    private readonly DataChannelManager _dataChannelManager;
    private readonly AcsModule _acsModule;
    private readonly IJSObjectReference _jsDataChannelReceiver;
    private readonly DotNetObjectReference<DataChannelReceiver> _thisDotNetRef;
    private bool _initialized;
    private bool _disposed;

    public int ChannelId { get; private set; }
    public string SenderParticipantIdentifier { get; private set; } = "";

    public DataChannelReceiver(DataChannelManager dataChannelManager, AcsModule acsModule, IJSObjectReference jsDataChannelReceiver)
    {
        _logger = Static.Logging.LoggerFactory.CreateLogger<DataChannelReceiver>();
        _dataChannelManager = dataChannelManager;
        _acsModule = acsModule;
        _jsDataChannelReceiver = jsDataChannelReceiver;
        _thisDotNetRef = DotNetObjectReference.Create(this);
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
            foreach(var jsCallback in _jsCallbacks)
            {
                var callbackName = jsCallback.Key;
                var jsObject = jsCallback.Value;
                await _acsModule.RemoveCallbackAsync(_jsDataChannelReceiver, callbackName, jsObject);
                await jsObject.DisposeAsync();
            }
            _jsCallbacks.Clear();

            await _jsDataChannelReceiver.DisposeAsync().ConfigureAwait(false);

            _thisDotNetRef.Dispose();
            _disposed = true;
        }
    }

    /// <summary>
    /// The setup is guarded, but the drain loop below runs on every call. It reads until
    /// ReadMessageAsync returns null, which it does whenever a read throws.
    /// </summary>
    public async Task InitializeAsync()
    {
        if (!_initialized)
        {
            ChannelId = await _acsModule.GetPropertyAsync<int>(_jsDataChannelReceiver, "channelId");
            var jsSenderParticipantIdentifier = await _acsModule.GetPropertyAsync<IJSObjectReference>(_jsDataChannelReceiver, "senderParticipantIdentifier");
            try
            {
                // The JS identifier object is released in the finally even if resolving its id
                // throws.
                SenderParticipantIdentifier = await _acsModule.GetCommunicationIdentifierId(jsSenderParticipantIdentifier);
            }
            finally
            {
                if (jsSenderParticipantIdentifier is not null)
                {
                    await jsSenderParticipantIdentifier.DisposeAsync();
                }
            }

            var jsMessageReadyCallback = await _acsModule.AddCallbackAsync<DataChannelReceiver>(_jsDataChannelReceiver, "messageReady", _thisDotNetRef, nameof(OnMessageReady), true);
            _jsCallbacks.Add("messageReady", jsMessageReadyCallback);

            var jsCloseCallback = await _acsModule.AddCallbackAsync<DataChannelReceiver>(_jsDataChannelReceiver, "close", _thisDotNetRef, nameof(OnClose), true);
            _jsCallbacks.Add("close", jsCloseCallback);

            _initialized = true;
        }

        // When we get a new stream only the first message ready event is triggered, so read the next ready message in a while loop
        var message = await ReadMessageAsync();
        while (message is not null)
        {
            _dataChannelManager.OnMessageReady(ChannelId, SenderParticipantIdentifier, message);
            message = await ReadMessageAsync();
        }
    }

    [JSInvokable]
    public async Task OnMessageReady()
    {
        if (!_disposed)
        {
            var message = await ReadMessageAsync();
            if (message is not null)
            {
                _dataChannelManager.OnMessageReady(ChannelId, SenderParticipantIdentifier, message);
            }
        }
    }

    [JSInvokable]
    public async Task OnClose()
    {
        _logger.LogInformation($"{nameof(DataChannelReceiver)}::{nameof(OnClose)}: channel={ChannelId}, sender={SenderParticipantIdentifier}");
        await DisposeAsync();
    }

    /// <summary>
    /// Both branches return null: a JSException is swallowed without logging and treated as no
    /// message, while any other exception is logged first.
    /// </summary>
    private async Task<string?> ReadMessageAsync()
    {
        try
        {
            var jsDataChannelMessage = await _jsDataChannelReceiver.InvokeAsync<IJSObjectReference>("readMessage");
            try
            {
                var data = await _acsModule.GetPropertyAsync<byte[]>(jsDataChannelMessage, "data");
                return Encoding.UTF8.GetString(data);
            }
            finally
            {
                if (jsDataChannelMessage is not null)
                {
                    // The JS message object is released even when reading or decoding its data
                    // throws.
                    await jsDataChannelMessage.DisposeAsync();
                }
            }
        }
        catch (JSException)
        {
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception in ReadMessageAsync");
        }
        return null;
    }
}
