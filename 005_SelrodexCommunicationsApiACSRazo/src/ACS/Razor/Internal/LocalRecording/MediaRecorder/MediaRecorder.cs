/*
 * Wraps a browser-side recorder manager created through the module's JS interop and turns its
 * callbacks into .NET events and a small request state machine. The private constructor is reached
 * only through CreateMediaRecorderAsync, which creates the JS manager and returns null if that
 * fails. StartAsync and StopAsync set RequestState to StartRequested or StopRequested and ask the
 * JS side to act. The JS side answers by calling OnIsRecordingActiveChanged, which flips
 * IsRecordingActive, returns the state to Idle and raises the events. While a recording is active,
 * a one-shot timer stops it after one minute, and blob URLs reported under the active id are
 * forwarded through RecordingBlobAvailable.
 */
using Microsoft.JSInterop;
using System;
using System.Threading;
using System.Threading.Tasks;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;
using Microsoft.Extensions.Logging;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.LocalRecording.MediaRecorder;

internal class MediaRecorder : IMediaRecorder, IAsyncDisposable
{
    public MediaRecorderRequestState RequestState { get; private set; }

    public bool IsRecordingActive { get; private set; }

    public event EventHandler<IsRecordingActiveChangedEventArgs>? IsRecordingActiveChanged;
    public event EventHandler? RecordingRequestStateChanged;
    public event EventHandler<RecordingBlobAvailableEventArgs>? RecordingBlobAvailable;

    private readonly AcsModule _acsModule;
    private readonly ILogger _logger;
    private readonly SemaphoreSlim _objLock = new(1, 1);
    /// <summary>
    /// Passed to JS so the manager can call the two JSInvokable callbacks; disposed in
    /// DisposeAsyncCore.
    /// </summary>
    private readonly DotNetObjectReference<MediaRecorder> _thisDotNetRef;

    private IJSObjectReference? _jsMediaRecorderManager;
    private string _activeRecordingId = string.Empty;
    private bool _disposed;
    private Timer? _timer;
    /// <summary>
    /// With an infinite period the timer fires once, one minute after the recording becomes active,
    /// and then calls StopAsync.
    /// </summary>
    private readonly TimeSpan _delay = TimeSpan.FromMinutes(1);
    private readonly TimeSpan _period = Timeout.InfiniteTimeSpan;

    private MediaRecorder(
        AcsModule acsModule,
        ILoggerFactory loggerFactory)
    {
        _acsModule = acsModule;
        _logger = loggerFactory.CreateLogger<MediaRecorder>();
        _thisDotNetRef = DotNetObjectReference.Create(this);
    }

    public static async Task<MediaRecorder?> CreateMediaRecorderAsync(
        AcsModule acsModule,
        IJSObjectReference jsMediaStream,
        ILoggerFactory loggerFactory)
    {
        var mediaRecorder = new MediaRecorder(acsModule, loggerFactory);
        // A recorder without a JS manager is disposed at once, so callers get either a usable
        // recorder or null.
        if (await mediaRecorder.InitializeAsync(jsMediaStream) == false)
        {
            await mediaRecorder.DisposeAsync();
            mediaRecorder = null;
        }

        return mediaRecorder;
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
            // The JS manager's own dispose runs before the interop reference is released.
            if (_jsMediaRecorderManager != null)
            {
                await _jsMediaRecorderManager.InvokeVoidAsync(
                    "dispose");
                await _jsMediaRecorderManager.DisposeAsync();
            }

            ResetActiveRecordingState();
            // After this the JS side can no longer invoke the callbacks on this instance.
            _thisDotNetRef.Dispose();
            _disposed = true;
        }
    }

    public async Task<string> StartAsync(int timesliceMs = 500)
    {
        try
        {
            await _objLock.WaitAsync();

            // Start needs a JS manager, no active recording and no pending request.
            if (_jsMediaRecorderManager == null ||
                IsRecordingActive ||
                RequestState != MediaRecorderRequestState.Idle)
            {
                _logger.LogError("Invalid recording state for StartAsync. Unable to start recording.");
                return string.Empty;
            }

            UpdateRecordingRequestState(MediaRecorderRequestState.StartRequested);

            // Format N gives 32 hex digits without hyphens; the id goes to JS and comes back in
            // every callback, where it is matched.
            var recordingId = Guid.NewGuid().ToString("N");
            // timesliceMs, 500 by default, is forwarded unchanged. A true result only means the
            // request was accepted: the state stays StartRequested and IsRecordingActive stays
            // false until JS calls OnIsRecordingActiveChanged.
            if (await _jsMediaRecorderManager.InvokeAsync<bool>(
                identifier: "startRecording",
                recordingId,
                timesliceMs))
            {
                _activeRecordingId = recordingId;
                return recordingId;
            }

            // On a rejected start the id is not kept, and the state returns to Idle, raising
            // RecordingRequestStateChanged.
            _logger.LogError("Error encountered while attempting to start recording.");
            ResetActiveRecordingState();
            UpdateRecordingRequestState(MediaRecorderRequestState.Idle);
        }
        finally
        {
            _objLock.Release();
        }

        return string.Empty;
    }

    public async Task StopAsync()
    {
        try
        {
            await _objLock.WaitAsync();

            // Stop needs a JS manager, an active recording and no pending request.
            if (_jsMediaRecorderManager == null ||
                IsRecordingActive == false ||
                RequestState != MediaRecorderRequestState.Idle)
            {
                _logger.LogError("Invalid recording state for StopAsync. Unable to stop recording.");
                return;
            }

            UpdateRecordingRequestState(MediaRecorderRequestState.StopRequested);

            // On true the state stays StopRequested until the JS callback reports the recording
            // inactive; on false it returns to Idle at once and the recording stays active.
            if (await _jsMediaRecorderManager.InvokeAsync<bool>(
                identifier: "stopRecording") == false)
            {
                _logger.LogError("Error encountered while attempting to stop recording.");
                UpdateRecordingRequestState(MediaRecorderRequestState.Idle);
            }
        }
        finally
        {
            _objLock.Release();
        }
    }


    /// <summary>
    /// Only a JSException is caught and logged. The callback names are passed with nameof, so they
    /// follow any rename of the two JSInvokable methods.
    /// </summary>
    private async Task<bool> InitializeAsync(IJSObjectReference jsMediaStream)
    {
        IJSObjectReference? jsMediaRecorderManager = null;
        try
        {
            jsMediaRecorderManager = await _acsModule.InvokeAsync<IJSObjectReference>(
                "createMediaRecorderManager",
                jsMediaStream,
                _thisDotNetRef,
                nameof(OnIsRecordingActiveChanged),
                nameof(OnRecordingBlobAvailable));
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, "Exception in InitializeAsync");
        }

        if (jsMediaRecorderManager != null)
        {
            _jsMediaRecorderManager = jsMediaRecorderManager;
            return true;
        }

        return false;
    }

    private void UpdateRecordingRequestState(MediaRecorderRequestState newRecordingRequestState)
    {
        if (newRecordingRequestState != RequestState)
        {
            RequestState = newRecordingRequestState;
            RecordingRequestStateChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    private void ResetActiveRecordingState()
    {
        DisposeTimer();
        _activeRecordingId = string.Empty;
    }

    /// <summary>
    /// Goes through StopAsync's normal checks, so if a stop is already pending or the recording has
    /// ended, the call only logs an error.
    /// </summary>
    private async Task OnTimerElapsedAsync()
    {
        await StopAsync();
    }

    private void StartTimer()
    {
        // Any earlier timer is disposed first, so at most one stop is scheduled.
        DisposeTimer();
        _timer = new Timer(
            async _ => { await OnTimerElapsedAsync();},
            null,
            _delay,
            _period);
    }

    private void DisposeTimer()
    {
        _timer?.Dispose();
        _timer = null;
    }

    /// <summary>
    /// JS invokable method supporting the JS MediaRecorderManager.
    /// </summary>
    [JSInvokable]
    public async Task OnIsRecordingActiveChanged(string recordingId, bool isActive)
    {
        // If calling from an anonymous method or non-async method
        // See: https://github.com/dotnet/aspnetcore/issues/15959
        var changed = false;
        // If JS reports during startRecording, this callback waits until StartAsync has stored
        // _activeRecordingId and released the lock, so the id comparison below can match; a
        // disposed instance ignores late calls.
        try
        {
            await _objLock.WaitAsync();

            if (_disposed)
            {
                return;
            }

            // A report for another id, or one that repeats the current flag, changes nothing and
            // raises no event.
            if (recordingId == _activeRecordingId &&
                isActive != IsRecordingActive)
            {
                IsRecordingActive = isActive;
                changed = true;

                // Going inactive clears the id and the timer; going active schedules the
                // one-minute stop.
                if (IsRecordingActive == false)
                {
                    ResetActiveRecordingState();
                }
                else
                {
                    StartTimer();
                }

                // Raised while the lock is held, ending a pending start or stop request.
                UpdateRecordingRequestState(MediaRecorderRequestState.Idle);
            }
        }
        finally
        {
            _objLock.Release();
        }

        // IsRecordingActiveChanged is raised after the lock is released, with the values as
        // reported by JS.
        if (changed)
        {
            IsRecordingActiveChanged?.Invoke(this, new IsRecordingActiveChangedEventArgs(recordingId, isActive));
        }
    }

    /// <summary>
    /// JS invokable method supporting the JS MediaRecorderManager.
    /// </summary>
    [JSInvokable]
    public void OnRecordingBlobAvailable(string recordingId, string blobUrl)
    {
        // Runs without the lock. Once the recording has ended, _activeRecordingId is empty, so
        // blobs reported under the old id no longer match and are dropped.
        if (recordingId == _activeRecordingId && 
            string.IsNullOrWhiteSpace(blobUrl) == false)
        {
            RecordingBlobAvailable?.Invoke(this, new RecordingBlobAvailableEventArgs(_activeRecordingId, blobUrl));
        }
    }
}
