/*
 * Keeps a call's recording state (whether a recording is active, and whether it is running or
 * paused) in step with the other ends of a data channel, by sending recording events on it and
 * applying the events it receives. The constructor subscribes to one channel id. The
 * Recording*Async methods send an event and then set the two flags locally, while incoming
 * messages set them through DataChannel_MessageReady. Initialize starts a background lookup that
 * polls CallRecordingProvider for a recording already running on the call. Each state change
 * raises the same two CallRecording notifications, and Dispose unsubscribes and cancels the
 * lookup.
 */
using CommunityToolkit.Diagnostics;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Recording.Models;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Recording;

internal class CallRecordingNotificationsTemporaryFix : IDisposable
{
    /// <summary>
    /// Number of retries after the first attempt, so the lookup makes at most seven requests.
    /// </summary>
    private const int GetRecordingIdMaxRetryAttempts = 6;
    /// <summary>
    /// The same id is used to register the receive handler and to send, so sent and received events
    /// travel on one channel.
    /// </summary>
    private const int RecordingManagerChannelId = 9999;
    /// <summary>
    /// Base wait for the linear backoff: retry n waits n times this, so retries 1 to 6 wait 1 s to
    /// 6 s, 21 s in total.
    /// </summary>
    private static readonly TimeSpan GetRecordingIdRetryInterval = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Shared by Initialize's background lookup and by Dispose, which cancels it.
    /// </summary>
    private readonly CancellationTokenSource _getRecordingIdCancellationTokenSource = new CancellationTokenSource();

    private readonly CallRecording _callRecording;
    private readonly CallRecordingProvider _callRecordingProvider;
    private readonly IDataChannel _dataChannel;

    private bool _disposed = false;

    /// <summary>
    /// True from start until stop, including while paused.
    /// </summary>
    public bool IsAcsRecordingActive { get; private set; }
    /// <summary>
    /// True only while the recording runs; false when it is paused or stopped.
    /// </summary>
    public bool IsAcsRecordingStarted { get; private set; }

    public CallRecordingNotificationsTemporaryFix(CallRecording callRecording, CallRecordingProvider callRecordingProvider, IDataChannel dataChannel)
    {
        _callRecording = callRecording;
        _callRecordingProvider = callRecordingProvider;
        _dataChannel = dataChannel;

        // Dispose removes this subscription with the same id and handler pair.
        _dataChannel.RegisterMessageReadyEventHandlerForChannelId(RecordingManagerChannelId, DataChannel_MessageReady);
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
                _dataChannel.UnregisterMessageReadyEventHandlerForChannelId(RecordingManagerChannelId, DataChannel_MessageReady);

                // Cancelling stops the background lookup between attempts and before it applies
                // any result.
                _getRecordingIdCancellationTokenSource.Cancel();
                _getRecordingIdCancellationTokenSource.Dispose();
            }

            _disposed = true;
        }
    }

    public void Initialize()
    {
        // Fire-and-forget: this returns at once, and the lookup's result arrives later through the
        // state events.
        Task.Run(async () => await GetActiveRecordingIdAsync(_getRecordingIdCancellationTokenSource.Token));
    }

    public async Task RecordingStartedAsync()
    {
        // The event is sent before the flags change, so if sending throws, the local state and
        // notifications are left untouched.
        await SendDataChannelMessage(new RecordingEventDataChannelMessage(RecordingEventType.Started));

        IsAcsRecordingActive = true;
        IsAcsRecordingStarted = true;
        TriggerCallRecordingStateEvents();
    }

    public async Task RecordingResumedAsync()
    {
        await SendDataChannelMessage(new RecordingEventDataChannelMessage(RecordingEventType.Resumed));

        IsAcsRecordingActive = true;
        IsAcsRecordingStarted = true;
        TriggerCallRecordingStateEvents();
    }

    public async Task RecordingPausedAsync()
    {
        await SendDataChannelMessage(new RecordingEventDataChannelMessage(RecordingEventType.Paused));

        IsAcsRecordingActive = true;
        // Paused keeps the recording active but not started.
        IsAcsRecordingStarted = false;
        TriggerCallRecordingStateEvents();
    }

    public async Task RecordingStoppedAsync()
    {
        await SendDataChannelMessage(new RecordingEventDataChannelMessage(RecordingEventType.Stopped));

        IsAcsRecordingActive = false;
        IsAcsRecordingStarted = false;
        TriggerCallRecordingStateEvents();
    }

    private async Task SendDataChannelMessage(RecordingEventDataChannelMessage dataChannelMessage)
    {
        await _dataChannel.SendMessageAsync(RecordingManagerChannelId, JsonSerializer.Serialize(dataChannelMessage));
    }

    private async Task GetActiveRecordingIdAsync(CancellationToken cancellationToken)
    {
        // Without a provider there is nothing to poll, so the state stays as it is.
        if (_callRecordingProvider is null)
        {
            return;
        }

        var success = false;
        var activeRecordingId = string.Empty;

        var state = CallRecordingState.Unknown;

        // Stops on the first non-null response, after seven attempts (retryAttempts 0 to 6), or on
        // cancellation.
        for (var retryAttempts = 0; !success && retryAttempts <= GetRecordingIdMaxRetryAttempts && !cancellationToken.IsCancellationRequested; retryAttempts++)
        {
            if (retryAttempts > 0)
            {
                // For example, retry 3 waits 3 s before its request.
                await Task.Delay(GetRecordingIdRetryInterval * retryAttempts, cancellationToken);
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // The call id is fetched again on each attempt, because a blank id skips the request
            // and the loop tries again.
            var serverCallId = await _callRecording.GetServerCallIdAsync();

            if (!string.IsNullOrWhiteSpace(serverCallId))
            {
                var recordingInfoResponseBody = await _callRecordingProvider.GetActiveRecordingIdAsync(serverCallId, cancellationToken);

                // Any response ends the loop, even one without a recording id; only a null result,
                // from an error or a blank call id, leads to another attempt.
                success = recordingInfoResponseBody is not null;

                if (!string.IsNullOrWhiteSpace(recordingInfoResponseBody?.RecordingId))
                {
                    activeRecordingId = recordingInfoResponseBody.RecordingId;

                    state = recordingInfoResponseBody.State;
                }
            }
        }

        // Once cancelled, for example by Dispose, any result is discarded, so no events fire after
        // disposal.
        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }

        // If no recording was found, nothing changes. A found recording counts as active, and as
        // started only when its state is Started; any other state leaves it paused.
        if (!string.IsNullOrWhiteSpace(activeRecordingId))
        {
            IsAcsRecordingActive = true;
            IsAcsRecordingStarted = state == CallRecordingState.Started;
            TriggerCallRecordingStateEvents();

            _callRecording.TriggerGetActiveRecordingId();
        }
    }

    private void DataChannel_MessageReady(object? sender, DataChannelMessageReadyEventArgs e)
    {
        // The message is the JSON that SendDataChannelMessage wrote; System.Text.Json writes the
        // enum as a number by default.
        var dataChannelMessage = JsonSerializer.Deserialize<RecordingEventDataChannelMessage>(e.Message);

        // A type outside the four cases changes no flags but still raises the events below.
        switch (dataChannelMessage.Type)
        {
            case RecordingEventType.Started:
                IsAcsRecordingActive = true;
                IsAcsRecordingStarted = true;
                // Only a received Started event asks CallRecording to fetch the recording id; the
                // other events change the flags alone.
                _callRecording.TriggerGetActiveRecordingId();
                break;
            case RecordingEventType.Resumed:
                IsAcsRecordingActive = true;
                IsAcsRecordingStarted = true;
                break;
            case RecordingEventType.Paused:
                IsAcsRecordingActive = true;
                IsAcsRecordingStarted = false;
                break;
            case RecordingEventType.Stopped:
                IsAcsRecordingActive = false;
                IsAcsRecordingStarted = false;
                break;
        }

        TriggerCallRecordingStateEvents();
    }

    private void TriggerCallRecordingStateEvents()
    {
        // Both notifications fire on every state change, in this order, with this instance as
        // sender.
        _callRecording.AcsCallRecordingInfo_IsRecordingActiveChanged(this, EventArgs.Empty);
        _callRecording.AcsCallRecordingInfo_RecordingsUpdated(this, EventArgs.Empty);
    }

    private enum RecordingEventType
    {
        Started,
        Resumed,
        Paused,
        Stopped
    }

    /// <summary>
    /// The message carries only the event type.
    /// </summary>
    private record struct RecordingEventDataChannelMessage(RecordingEventType Type);
}
