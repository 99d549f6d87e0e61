/*
 * Wraps a JavaScript media recorder object and drives it from .NET, with JavaScript reporting
 * state changes and recorded data back through a .NET object reference. The static factory builds
 * the instance and creates the JavaScript manager; if that fails it disposes the instance and
 * returns null. StartAsync and StopAsync hold a semaphore, check state and move RequestState to a
 * requested value. The JavaScript callback OnIsRecordingActiveChanged, holding the same semaphore,
 * confirms the change, sets IsRecordingActive and returns RequestState to Idle. It also arms or
 * disarms a one-shot timer that calls StopAsync one minute after recording becomes active; blob
 * URLs for the active recording are passed on as events.
 */
using Selrodex.UnifiedClient.Services.Models.JS;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.Services.MediaRecorder;

internal class MediaRecorder : IMediaRecorder, IAsyncDisposable
{
    /// <summary>
    /// Module helper used to create the JavaScript manager; it is handed in by the caller and not
    /// disposed here.
    /// </summary>
    private readonly IJSModuleHelper _jsMediaRecorderService;
    private readonly ILogger _logger;
    /// <summary>
    /// Passed to JavaScript so it can call the JSInvokable methods below; disposed last in
    /// DisposeAsyncCore so callbacks stop reaching this instance.
    /// </summary>
    private readonly DotNetObjectReference<MediaRecorder> _thisDotNetRef;
    /// <summary>
    /// Only one of StartAsync, StopAsync and the active-state callback runs at a time, so each
    /// state check and the transition that follows happen together even across awaits.
    /// </summary>
    private readonly SemaphoreSlim _objLock = new(1, 1);

    /// <summary>
    /// Null until InitializeAsync succeeds; StartAsync and StopAsync log an error and do nothing
    /// while it is null.
    /// </summary>
    private IJSObjectReference? _jsMediaRecorderManager;
    /// <summary>
    /// Id of the recording JavaScript was asked to start; callbacks carrying any other id are
    /// ignored, and empty means no recording.
    /// </summary>
    private string _activeRecordingId = string.Empty;
    private bool _disposed;
    private Timer? _timer;
    private readonly TimeSpan _delay = TimeSpan.FromMinutes(1);
    /// <summary>
    /// An infinite period makes the timer fire once each time it is armed.
    /// </summary>
    private readonly TimeSpan _period = Timeout.InfiniteTimeSpan;

    public bool IsRecordingActive { get; private set; }
    public MediaRecorderRequestState RequestState { get; private set; }

    public event EventHandler<IsRecordingActiveChangedEventArgs>? IsRecordingActiveChanged;
    public event EventHandler? RecordingRequestStateChanged;
    public event EventHandler<RecordingBlobAvailableEventArgs>? RecordingBlobAvailable;

    private MediaRecorder(IJSModuleHelper jsMediaRecorderService, ILoggerFactory loggerFactory)
    {
        _jsMediaRecorderService = jsMediaRecorderService;
        _logger = loggerFactory.CreateLogger<MediaRecorder>();

        _thisDotNetRef = DotNetObjectReference.Create(this);
    }

    /// <summary>
    /// Callers get either a fully initialized recorder or null, never a half-built one.
    /// </summary>
    public static async Task<MediaRecorder?> CreateMediaRecorderAsync(IJSModuleHelper jsMediaRecorderService,
        IJSObjectReference jsMediaStream, ILoggerFactory loggerFactory)
    {
        var mediaRecorder = new MediaRecorder(jsMediaRecorderService, loggerFactory);

        if (!await mediaRecorder.InitializeAsync(jsMediaStream))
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

    /// <summary>
    /// Repeated calls return at once because of _disposed. The timer goes first so it cannot fire a
    /// StopAsync during teardown; the JavaScript object is asked to dispose itself before its
    /// interop handle is released.
    /// </summary>
    protected virtual async ValueTask DisposeAsyncCore()
    {
        if (_disposed)
        {
            return;
        }

        _timer?.Dispose();
        _timer = null;

        if (_jsMediaRecorderManager is not null)
        {
            await _jsMediaRecorderManager.InvokeVoidAsync("dispose");
            await _jsMediaRecorderManager.DisposeAsync();
        }

        ResetActiveRecordingState();

        _thisDotNetRef.Dispose();

        _disposed = true;
    }

    /// <summary>
    /// Returns the new recording id, or an empty string when the state is invalid or JavaScript
    /// reports failure. On success RequestState stays StartRequested until the callback reports the
    /// recording active, so a second call before then returns empty.
    /// </summary>
    public async Task<string> StartAsync(int timesliceMs = 500)
    {
        try
        {
            await _objLock.WaitAsync();

            if (_jsMediaRecorderManager is null || IsRecordingActive || RequestState != MediaRecorderRequestState.Idle)
            {
                _logger.LogError("Invalid recording state for StartAsync. Unable to start recording.");
                return string.Empty;
            }

            UpdateRecordingRequestState(MediaRecorderRequestState.StartRequested);

            var recordingId = Guid.NewGuid().ToString("N");

            var wasStartRecordingSuccessful =
                await _jsMediaRecorderManager.InvokeAsync<bool>("startRecording", recordingId, timesliceMs);

            if (wasStartRecordingSuccessful)
            {
                // The semaphore is still held here, so a callback for this id waits until release
                // and by then finds the id stored.
                _activeRecordingId = recordingId;
                return recordingId;
            }

            _logger.LogError("Error encountered while attempting to start recording.");

            ResetActiveRecordingState();
            UpdateRecordingRequestState(MediaRecorderRequestState.Idle);
        }
        catch
        {
            // Restores Idle and clears the id before rethrowing, so a failed JavaScript call does
            // not block every later StartAsync.
            ResetActiveRecordingState();
            UpdateRecordingRequestState(MediaRecorderRequestState.Idle);
            throw;
        }
        finally
        {
            _objLock.Release();
        }

        return string.Empty;
    }

    /// <summary>
    /// Needs an active recording and no pending request. On success RequestState stays
    /// StopRequested until the callback reports the recording inactive; a false result or an
    /// exception returns it to Idle.
    /// </summary>
    public async Task StopAsync()
    {
        try
        {
            await _objLock.WaitAsync();

            if (_jsMediaRecorderManager is null || !IsRecordingActive || RequestState != MediaRecorderRequestState.Idle)
            {
                _logger.LogError("Invalid recording state for StopAsync. Unable to stop recording.");
                return;
            }

            UpdateRecordingRequestState(MediaRecorderRequestState.StopRequested);

            var wasStopRecordingSuccessful = await _jsMediaRecorderManager.InvokeAsync<bool>("stopRecording");
            if (!wasStopRecordingSuccessful)
            {
                _logger.LogError("Error encountered while attempting to stop recording.");
                UpdateRecordingRequestState(MediaRecorderRequestState.Idle);
            }
        }
        catch
        {
            UpdateRecordingRequestState(MediaRecorderRequestState.Idle);
            throw;
        }
        finally
        {
            _objLock.Release();
        }
    }

    /// <summary>
    /// Passes the stream, the .NET reference and the names of the two callback methods to
    /// createMediaRecorderManager. A JSException is logged and reported as false; other exceptions
    /// reach the factory's caller.
    /// </summary>
    private async Task<bool> InitializeAsync(IJSObjectReference jsMediaStream)
    {
        IJSObjectReference? jsMediaRecorderManager = null;

        try
        {
            jsMediaRecorderManager = await _jsMediaRecorderService.InvokeAsync<IJSObjectReference>(
                "createMediaRecorderManager", jsMediaStream,
                _thisDotNetRef, 
                nameof(OnIsRecordingActiveChanged), 
                nameof(OnRecordingBlobAvailable));
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, $"Exception in {nameof(InitializeAsync)}");
        }

        if (jsMediaRecorderManager is not null)
        {
            _jsMediaRecorderManager = jsMediaRecorderManager;
            return true;
        }

        return false;
    }

    private void UpdateRecordingRequestState(MediaRecorderRequestState newRecordingRequestState)
    {
        // Raises RecordingRequestStateChanged only on a real change, so setting Idle while already
        // Idle does not notify.
        if (newRecordingRequestState != RequestState)
        {
            RequestState = newRecordingRequestState;
            RecordingRequestStateChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Clearing the id makes later callbacks for the old recording fail the id check.
    /// </summary>
    private void ResetActiveRecordingState()
    {
        StopTimer();
        _activeRecordingId = string.Empty;
    }

    /// <summary>
    /// The timer is created on the first activation and reused afterwards; Change restarts the full
    /// one-minute delay. Exceptions from the timed StopAsync are logged and not rethrown from the
    /// timer callback.
    /// </summary>
    private void StartTimer()
    {
        if (_timer is null)
        {
            // Initialize member variable if it's the first time
            _timer = new Timer(async _ =>
            {
                try
                {
                    await StopAsync();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, $"Exception in timed {nameof(StopAsync)}");
                }
            }, null, _delay, _period);
        }
        else
        {
            // Restart member variable (move timer to start at the new delay and period)
            _timer?.Change(_delay, _period);
        }
    }

    private void StopTimer()
    {
        // Disarms the timer without disposing it, so StartTimer can rearm the same instance.
        _timer?.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
    }

#pragma warning disable CA1822
    [JSInvokable("OnIsRecordingActiveChanged")]
    public async Task OnIsRecordingActiveChanged(string recordingId, bool isActive)
    {
        var changed = false;

        try
        {
            await _objLock.WaitAsync();

            if (_disposed)
            {
                return;
            }

            if (recordingId == _activeRecordingId && isActive != IsRecordingActive)
            {
                IsRecordingActive = isActive;
                changed = true;

                if (!IsRecordingActive)
                {
                    ResetActiveRecordingState();
                }
                else
                {
                    // Recording started - kick off the timer
                    StartTimer();
                }

                UpdateRecordingRequestState(MediaRecorderRequestState.Idle);
            }
        }
        finally
        {
            _objLock.Release();
        }

        if (changed)
        {
            IsRecordingActiveChanged?.Invoke(this,
                new IsRecordingActiveChangedEventArgs(recordingId, isActive));
        }
    }
#pragma warning restore CA1822

#pragma warning disable CA1822
    [JSInvokable("OnRecordingBlobAvailable")]
    public void OnRecordingBlobAvailable(string recordingId, string blobUrl)
    {
        // A blank URL or a URL for a recording that is no longer active raises no event.
        if (recordingId == _activeRecordingId && !string.IsNullOrWhiteSpace(blobUrl))
        {
            RecordingBlobAvailable?.Invoke(this, 
                new RecordingBlobAvailableEventArgs(_activeRecordingId, blobUrl));
        }
    }
#pragma warning restore CA1822
}
