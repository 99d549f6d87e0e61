/*
 * Wraps one JavaScript data channel sender, for use by DataChannelManager. InitializeAsync caches
 * the channel id and maximum message size. After that, messages are sent as UTF-8 bytes and
 * recipients can be restricted with setParticipants. Disposal closes the JS channel.
 */
using Microsoft.JSInterop;
using System.Text;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.DataChannel;

internal class DataChannelSender : IAsyncDisposable
{
    private readonly AcsModule _acsModule;
    private readonly IJSObjectReference _jsDataChannelSender;
    private bool _initialized;
    private bool _disposed;

    public int ChannelId { get; private set; }
    public int MaxMessageSize { get; private set; }

    public DataChannelSender(AcsModule acsModule, IJSObjectReference jsDataChannelSender)
    {
        _acsModule = acsModule;
        _jsDataChannelSender = jsDataChannelSender;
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
            // The JS sender is closed before its reference is released, because after disposal it
            // can no longer be called.
            await _jsDataChannelSender.InvokeVoidAsync("close").ConfigureAwait(false);
            await _jsDataChannelSender.DisposeAsync().ConfigureAwait(false);
            _disposed = true;
        }
    }

    public async Task InitializeAsync()
    {
        if (!_initialized)
        {
            ChannelId = await _acsModule.GetPropertyAsync<int>(_jsDataChannelSender, "channelId");
            MaxMessageSize = await _acsModule.GetPropertyAsync<int>(_jsDataChannelSender, "maxMessageSize");
            _initialized = true;
        }
    }

    public async Task SendMessageAsync(string message)
    {
        // Before initialization or after disposal the message is dropped without error.
        if (!_disposed && _initialized)
        {
            await _jsDataChannelSender.InvokeVoidAsync("sendMessage", Encoding.UTF8.GetBytes(message));
        }
    }

    public async Task SetParticipantsAsync(CommunicationIdentifier[] userIds)
    {
        // A null array is treated as empty and still passed to setParticipants.
        userIds = userIds ?? new CommunicationIdentifier[0];
        var userIdParameters = userIds.Select<CommunicationIdentifier, object>(x => new CommunicationIdentifierInternal(x).JSInteropArgument).ToArray();
        if (!_disposed && _initialized)
        {
            // The array is wrapped in object[] so JSInterop passes it as one argument instead of
            // spreading each identifier as a separate argument.
            await _jsDataChannelSender.InvokeVoidAsync("setParticipants", new object[] { userIdParameters });
        }
    }
}
