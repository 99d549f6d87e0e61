/*
 * Drives a local recording of a call by joining a stream manager, which builds a mixed video and
 * audio media stream, with a media recorder that records that stream in the browser. StartAsync
 * builds the stream, creates a recorder through the service, subscribes to its three events and
 * starts it. The recorder's callbacks then return this object's request state to Idle, update the
 * active flag and forward blob URLs for the matching recording id. One semaphore serializes the
 * public calls and the recorder handlers; IsLocalRecordingActiveChanged is raised after it is
 * released, RecordingRequestStateChanged while it is held. A failed start, or a report that the
 * recording went inactive, runs ResetAsync to tear down the recorder and stream and clear the
 * per-recording flags.
 */
using CommunityToolkit.Diagnostics;
using Microsoft.JSInterop;
using System;
using System.Threading;
using System.Threading.Tasks;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.LocalRecording.MediaRecorder;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;
using Microsoft.Extensions.Logging;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.LocalRecording;

internal class LocalCallRecording : ILocalCallRecording, IAsyncDisposable
{
    private readonly ILogger _logger;
    private readonly RecordingMediaStreamManager _recordingMediaStreamManager;
    private readonly IMediaRecorderService _mediaRecorderService;
    /// <summary>
    /// Guards StartAsync, StopAsync and the recorder event handlers; ResetAsync does not take it,
    /// so its callers hold it.
    /// </summary>
    private readonly SemaphoreSlim _objLock = new(1, 1);

    private IMediaRecorder? _mediaRecorder;
    /// <summary>
    /// Empty whenever no recording has started successfully; used to filter out recorder events
    /// that belong to other recordings.
    /// </summary>
    private string _activeRecordingId = string.Empty;
    private bool _disposed;

    #region ILocalCallRecording properties

    public string ActiveRecordingId => _activeRecordingId;

    public bool IsLocalAudio { get; private set; }
    public bool IsLocalRecordingActive { get; private set; }
    public bool IsRemoteAudio { get; private set; }
    public bool IsScreenShare { get; private set; }
    public LocalRecordingRequestState RecordingRequestState { get; private set; }

    #endregion

    public event EventHandler<IsLocalRecordingActiveChangedEventArgs>? IsLocalRecordingActiveChanged;
    public event EventHandler? RecordingRequestStateChanged;
    public event EventHandler<RecordingBlobAvailableEventArgs>? RecordingBlobDataAvailable;

    public LocalCallRecording(
        AcsModule acsModule,
        Call call)
    {
        _logger = Logging.LoggerFactory.CreateLogger<LocalCallRecording>();
        _recordingMediaStreamManager = new RecordingMediaStreamManager(call);
        _mediaRecorderService = new MediaRecorderService(acsModule);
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
            await CleanUpMediaRecorderAsync().ConfigureAwait(false);
            await _recordingMediaStreamManager.DisposeAsync().ConfigureAwait(false);
            _disposed = true;
        }
    }

    public async Task<bool> StartAsync(
        bool localAudio = true,
        bool remoteAudio = true,
        bool screenShare = false)
    {
        bool success = false;
        try
        {
            await _objLock.WaitAsync();

            // Start is refused while a recording is active or a start or stop is still waiting on
            // the recorder, because the state only returns to Idle through
            // MediaRecorder_RecordingRequestStateChanged or ResetAsync.
            if (IsLocalRecordingActive || RecordingRequestState != LocalRecordingRequestState.Idle)
            {
                _logger.LogError("Invalid recording state for StartAsync. Unable to start recording.");
                return false;
            }

            // On success the state stays StartRequested until the recorder reports Idle through
            // its event.
            UpdateRecordingRequestState(LocalRecordingRequestState.StartRequested);

            var recordingId = string.Empty;
            // Any stage can leave recordingId empty: no stream built, no JS media stream, no
            // recorder created, or the recorder refusing to start.
            if (await _recordingMediaStreamManager.InitializeAsync(localAudio, remoteAudio, screenShare))
            {
                var jsRecordingMediaStream = await _recordingMediaStreamManager.GetJSRecordingMediaStreamAsync();
                if (jsRecordingMediaStream != null)
                {
                    _mediaRecorder = await _mediaRecorderService.CreateMediaRecorderAsync(
                        jsRecordingMediaStream);
                    if (_mediaRecorder != null)
                    {
                        // Attached before the recorder is started, so callbacks raised by its
                        // start already reach this object; CleanUpMediaRecorderAsync detaches the
                        // same three.
                        _mediaRecorder.RecordingRequestStateChanged += MediaRecorder_RecordingRequestStateChanged;
                        _mediaRecorder.IsRecordingActiveChanged += MediaRecorder_IsRecordingActiveChanged;
                        _mediaRecorder.RecordingBlobAvailable += MediaRecorder_RecordingBlobAvailable;

                        recordingId = await _mediaRecorder.StartAsync();
                    }
                }
            }

            // A blank id means some stage failed; for example a recorder that rejects the start
            // returns string.Empty, so success is false and ResetAsync undoes the stream and the
            // recorder.
            success = !string.IsNullOrWhiteSpace(recordingId);
            _activeRecordingId = success
                ? recordingId
                : string.Empty;
            // Stored before the failure branch, which clears them again through ResetAsync.
            IsLocalAudio = localAudio;
            IsRemoteAudio = remoteAudio;
            IsScreenShare = screenShare;

            if (!success)
            {
                _logger.LogError("Error encountered while attempting to start recording.");
                await ResetAsync();
            }
        }
        finally
        {
            _objLock.Release();
        }

        return success;
    }

    public async Task StopAsync()
    {
        try
        {
            await _objLock.WaitAsync();

            // Stop needs an active recording and no pending request.
            if (IsLocalRecordingActive == false ||
                RecordingRequestState != LocalRecordingRequestState.Idle)
            {
                _logger.LogError("Invalid recording state for StopAsync. Unable to stop recording.");
                return;
            }

            // The state stays StopRequested until the recorder reports Idle; that handler waits on
            // the lock and runs only after this method releases it.
            UpdateRecordingRequestState(LocalRecordingRequestState.StopRequested);

            if (_mediaRecorder != null)
            {
                await _mediaRecorder.StopAsync();
            }
        }
        finally
        {
            _objLock.Release();
        }
    }

    /// <summary>
    /// Re-raises a blob only for the current recording, with both strings non-blank and this object
    /// not disposed; it runs without the lock.
    /// </summary>
    private void MediaRecorder_RecordingBlobAvailable(object? sender, MediaRecorder.RecordingBlobAvailableEventArgs e)
    {
        if (_disposed == false &&
            string.IsNullOrWhiteSpace(e.RecordingBlobUrl) == false &&
            string.IsNullOrWhiteSpace(e.RecordingId) == false &&
            e.RecordingId == _activeRecordingId)
        {
            RecordingBlobDataAvailable?.Invoke(this, new RecordingBlobAvailableEventArgs(e.RecordingId, e.RecordingBlobUrl));
        }
    }

    /// <summary>
    /// Follows the recorder's request state only when it returns to Idle, because the
    /// StartRequested and StopRequested states are already set here by StartAsync and StopAsync.
    /// </summary>
    private async void MediaRecorder_RecordingRequestStateChanged(object? sender, EventArgs e)
    {
        try
        {
            await _objLock.WaitAsync();

            if (_mediaRecorder != null &&
                _mediaRecorder.RequestState == MediaRecorderRequestState.Idle)
            {
                UpdateRecordingRequestState(LocalRecordingRequestState.Idle);
            }
        }
        finally
        {
            _objLock.Release();
        }
    }

    /// <summary>
    /// Mirrors the recorder's active flag for the current recording. A change to false tears
    /// everything down through ResetAsync, which clears _activeRecordingId, so the event below is
    /// raised with the values from the recorder's arguments.
    /// </summary>
    private async void MediaRecorder_IsRecordingActiveChanged(
        object? sender,
        IsRecordingActiveChangedEventArgs e)
    {
        var changed = false;
        try
        {
            await _objLock.WaitAsync();

            if (_mediaRecorder != null &&
                e.RecordingId == _activeRecordingId &&
                e.IsRecordingActive != IsLocalRecordingActive)
            {
                IsLocalRecordingActive = e.IsRecordingActive;
                changed = true;

                if (IsLocalRecordingActive == false)
                {
                    await ResetAsync();
                }
            }
        }
        finally
        {
            _objLock.Release();
        }

        if (changed)
        {
            IsLocalRecordingActiveChanged?.Invoke(this, new IsLocalRecordingActiveChangedEventArgs(e.RecordingId, e.IsRecordingActive));
        }
    }

    /// <summary>
    /// Must run with _objLock held. Disposes the recorder before resetting the stream manager,
    /// clears the per-recording values and returns the request state to Idle.
    /// </summary>
    private async Task ResetAsync()
    {
        await CleanUpMediaRecorderAsync();
        await _recordingMediaStreamManager.ResetAsync();
        _activeRecordingId = string.Empty;
        IsLocalAudio = false;
        IsRemoteAudio = false;
        IsScreenShare = false;
        UpdateRecordingRequestState(LocalRecordingRequestState.Idle);
    }

    /// <summary>
    /// Handlers are detached before disposal, so events raised during or after disposal no longer
    /// reach this object.
    /// </summary>
    private async Task CleanUpMediaRecorderAsync()
    {
        if (_mediaRecorder != null)
        {
            _mediaRecorder.RecordingRequestStateChanged -= MediaRecorder_RecordingRequestStateChanged;
            _mediaRecorder.IsRecordingActiveChanged -= MediaRecorder_IsRecordingActiveChanged;
            _mediaRecorder.RecordingBlobAvailable -= MediaRecorder_RecordingBlobAvailable;
            await _mediaRecorder.DisposeAsync();
            _mediaRecorder = null;
        }
    }
    /// <summary>
    /// Raises RecordingRequestStateChanged only on an actual change, so repeated Idle updates from
    /// ResetAsync and the handler produce one event.
    /// </summary>
    private void UpdateRecordingRequestState(LocalRecordingRequestState newRecordingRequestState)
    {
        if (newRecordingRequestState != RecordingRequestState)
        {
            RecordingRequestState = newRecordingRequestState;
            RecordingRequestStateChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
