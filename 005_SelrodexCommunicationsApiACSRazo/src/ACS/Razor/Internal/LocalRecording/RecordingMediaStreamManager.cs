/*
 * Builds and maintains the browser-side media stream that a local recording records: one local
 * video stream, either the screen share or the camera stream, plus an optional track that mixes
 * the first local and first remote audio streams. InitializeAsync creates a JS recording stream
 * manager from the video stream, adds the audio track and subscribes to the streams' events.
 * GetJSRecordingMediaStreamAsync then returns the JS media stream to record. A dispose or source
 * change on any subscribed stream resets the manager, which tears down the JS object and
 * unsubscribes, and no stream is returned until InitializeAsync succeeds again. Mute changes on
 * the call are forwarded while local audio is part of the recording, and one semaphore serializes
 * initialization, reset and mute handling.
 */
using CommunityToolkit.Diagnostics;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;
using Microsoft.Extensions.Logging;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.LocalRecording;

internal class RecordingMediaStreamManager
{
    /// <summary>
    /// Maximum width and height handed to the JS manager when it is created from the video stream.
    /// </summary>
    private static readonly int RecordingMaxWidth = 1280;
    private static readonly int RecordingMaxHeight = 720;

    private readonly Call _call;
    private readonly ILogger _logger;
    private readonly SemaphoreSlim _objLock = new(1, 1);

    private LocalVideoStream? _localVideoStream;
    private LocalAudioStream? _localAudioStream;
    private RemoteAudioStream? _remoteAudioStream;
    private IJSObjectReference? _jsRecordingMediaStreamManager;
    /// <summary>
    /// True only after the video stream and all requested audio are set up; ResetInternalAsync
    /// clears it first.
    /// </summary>
    private bool _initialized;
    private bool _disposed;

    public RecordingMediaStreamManager(
        Call call)
    {
        _logger = Logging.LoggerFactory.CreateLogger<RecordingMediaStreamManager>();
        _call = call;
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
            await ResetAsync();
            _disposed = true;
        }
    }

    public async Task<IJSObjectReference?> GetJSRecordingMediaStreamAsync()
    {
        // Null until InitializeAsync succeeds and again after any reset; this read does not take
        // the lock.
        return (_initialized && _jsRecordingMediaStreamManager != null)
            ? await _jsRecordingMediaStreamManager.InvokeAsync<IJSObjectReference?>(
                identifier: "getMediaStream")
            : null;
    }

    public async Task<bool> InitializeAsync(
        bool localAudio = true,
        bool remoteAudio = true,
        bool screenShare = false)
    {
        var success = false;
        try
        {
            await _objLock.WaitAsync();

            // A second call while already initialized does nothing and returns false.
            if (_initialized == false)
            {
                // The stream is cast to LocalVideoStream. When no matching stream exists, or it is
                // of another type, nothing is set up and false is returned without a reset.
                var localVideoStream = (screenShare == true
                    ? _call.LocalVideoStreams.FirstOrDefault(x => x.IsScreenSharing)
                    : _call.LocalVideoStreams.FirstOrDefault(x => x.IsLocalVideoStream)) as LocalVideoStream;
                if (localVideoStream != null)
                {
                    _localVideoStream = localVideoStream;
                    // Subscribed before the JS manager is created, so a failure below is undone
                    // through ResetInternalAsync.
                    SubscribeLocalVideoStreamEvents();

                    _jsRecordingMediaStreamManager = await localVideoStream.CreateJSRecordingMediaStreamManagerAsync(
                        RecordingMaxWidth,
                        RecordingMaxHeight);
                    if (_jsRecordingMediaStreamManager != null)
                    {
                        var addMixedAudioTrackSuccess = true;
                        // With neither audio flag set, the recording is video only and counts as a
                        // success.
                        if (localAudio || remoteAudio)
                        {
                            // From here a mixed audio track is required, so success starts out
                            // false.
                            addMixedAudioTrackSuccess = false;
                            LocalAudioStream? localAudioStream = null;
                            RemoteAudioStream? remoteAudioStream = null;
                            IJSObjectReference? jsLocalAudioMediaStream = null;
                            IJSObjectReference? jsRemoteAudioMediaStream = null;

                            if (localAudio)
                            {
                                // Only the first local audio stream is used, and it is kept and
                                // watched only if it yields a JS media stream.
                                localAudioStream = _call.LocalAudioStreams.FirstOrDefault();
                                if (localAudioStream != null)
                                {
                                    jsLocalAudioMediaStream = await localAudioStream.GetMediaStreamAsync();
                                    if (jsLocalAudioMediaStream != null)
                                    {
                                        _localAudioStream = localAudioStream;
                                        SubscribeLocalAudioStreamEvents();
                                    }
                                }
                            }

                            if (remoteAudio)
                            {
                                remoteAudioStream = _call.RemoteAudioStreams.FirstOrDefault();
                                if (remoteAudioStream != null)
                                {
                                    jsRemoteAudioMediaStream = await remoteAudioStream.GetMediaStreamAsync();
                                    if (jsRemoteAudioMediaStream != null)
                                    {
                                        _remoteAudioStream = remoteAudioStream;
                                        SubscribeRemoteAudioStreamEvents();
                                    }
                                }
                            }

                            // Every requested source must have produced a stream. For example,
                            // with localAudio and remoteAudio both true and no remote audio stream
                            // on the call, jsRemoteAudioMediaStream stays null, the JS call is
                            // skipped and the method ends in a reset returning false. An
                            // unrequested source is passed as null, along with the call's current
                            // mute state.
                            if ((localAudio == false || jsLocalAudioMediaStream != null) &&
                                (remoteAudio == false || jsRemoteAudioMediaStream != null))
                            {
                                addMixedAudioTrackSuccess = await _jsRecordingMediaStreamManager.InvokeAsync<bool>(
                                    identifier: "addMixedAudioTrack",
                                    jsLocalAudioMediaStream,
                                    jsRemoteAudioMediaStream,
                                    _call.IsMuted);
                            }
                        }

                        if (addMixedAudioTrackSuccess == true)
                        {
                            _initialized = true;
                            success = true;
                        }
                        else
                        {
                            await ResetInternalAsync();
                        }
                    }
                    else
                    {
                        await ResetInternalAsync();
                    }
                }
            }
        }
        catch (JSException ex)
        {
            // A JS failure at any step undoes whatever was set up; other exception types are not
            // caught here.
            _logger.LogError(ex, "Exception in InitializeAsync");
            await ResetInternalAsync();
        }
        finally
        {
            _objLock.Release();
        }

        return success;
    }

    /// <summary>
    /// Public entry that takes the lock; the event handlers and DisposeAsyncCore reset through
    /// here.
    /// </summary>
    public async Task ResetAsync()
    {
        try
        {
            await _objLock.WaitAsync();
            await ResetInternalAsync();
        }
        finally
        {
            _objLock.Release();
        }
    }

    /// <summary>
    /// The caller must hold _objLock. Clears _initialized first, then detaches every handler, which
    /// also nulls the stream fields, and finally runs the JS manager's dispose before releasing the
    /// reference.
    /// </summary>
    private async Task ResetInternalAsync()
    {
        _initialized = false;

        UnsubscribeLocalVideoStreamEvents();
        UnsubscribeLocalAudioStreamEvents();
        UnsubscribeRemoteAudioStreamEvents();

        if (_jsRecordingMediaStreamManager != null)
        {
            await (_jsRecordingMediaStreamManager.InvokeVoidAsync(
                    identifier: "dispose")
                .ConfigureAwait(false));
            await _jsRecordingMediaStreamManager.DisposeAsync().ConfigureAwait(false);
            _jsRecordingMediaStreamManager = null;
        }
    }

    private void SubscribeLocalVideoStreamEvents()
    {
        if (_localVideoStream != null)
        {
            _localVideoStream.DisposeStarted += LocalVideoStreamInternal_DisposeStarted;
            _localVideoStream.VideoSourceChanged += LocalVideoStreamInternal_VideoSourceChanged;
        }
    }

    private void UnsubscribeLocalVideoStreamEvents()
    {
        if (_localVideoStream != null)
        {
            _localVideoStream.DisposeStarted -= LocalVideoStreamInternal_DisposeStarted;
            _localVideoStream.VideoSourceChanged -= LocalVideoStreamInternal_VideoSourceChanged;
            _localVideoStream = null;
        }
    }

    private void SubscribeLocalAudioStreamEvents()
    {
        if (_localAudioStream != null)
        {
            _localAudioStream.DisposeStarted += LocalAudioStreamInternal_DisposeStarted;
            _localAudioStream.AudioSourceChanged += LocalAudioStreamInternal_AudioSourceChanged;
            // Mute tracking is tied to the local audio stream, so it is attached and detached
            // together with that stream.
            _call.MutedChanged += Call_MutedChanged;
        }
    }

    private void UnsubscribeLocalAudioStreamEvents()
    {
        if (_localAudioStream != null)
        {
            _localAudioStream.DisposeStarted -= LocalAudioStreamInternal_DisposeStarted;
            _localAudioStream.AudioSourceChanged -= LocalAudioStreamInternal_AudioSourceChanged;
            _call.MutedChanged -= Call_MutedChanged;
            _localAudioStream = null;
        }
    }

    private void SubscribeRemoteAudioStreamEvents()
    {
        if (_remoteAudioStream != null)
        {
            // Only disposal of the remote stream is watched; there is no source-change handler for
            // it.
            _remoteAudioStream.DisposeStarted += RemoteAudioStreamInternal_DisposeStarted;
        }
    }

    private void UnsubscribeRemoteAudioStreamEvents()
    {
        if (_remoteAudioStream != null)
        {
            _remoteAudioStream.DisposeStarted -= RemoteAudioStreamInternal_DisposeStarted;
            _remoteAudioStream = null;
        }
    }

    /// <summary>
    /// Each of these events makes the built stream stale, so the whole recording stream is reset;
    /// the async void handlers wait on the lock.
    /// </summary>
    private async void LocalVideoStreamInternal_DisposeStarted(object? sender, EventArgs e)
    {
        await ResetAsync();
    }

    private async void LocalVideoStreamInternal_VideoSourceChanged(object? sender, VideoSourceChangedEventArgs e)
    {
        await ResetAsync();
    }

    private async void LocalAudioStreamInternal_DisposeStarted(object? sender, EventArgs e)
    {
        await ResetAsync();
    }

    private async void LocalAudioStreamInternal_AudioSourceChanged(object? sender, EventArgs e)
    {
        await ResetAsync();
    }

    private async void Call_MutedChanged(object? sender, CallMutedChangedEventArgs e)
    {
        try
        {
            await _objLock.WaitAsync();

            // Ignored when not initialized; the JS calls mute or unmute only the local audio track
            // inside the mixed recording.
            if (_initialized &&
                _jsRecordingMediaStreamManager != null)
            {
                if (e.IsMuted)
                {
                    await (_jsRecordingMediaStreamManager.InvokeVoidAsync("muteLocalAudioTrack"));
                }
                else
                {
                    await (_jsRecordingMediaStreamManager.InvokeVoidAsync("unmuteLocalAudioTrack"));
                }
            }
        }
        catch (JSException ex)
        {
            // A failed mute call resets the manager while the lock is still held, which is why the
            // internal reset is used here.
            _logger.LogError(ex, "Exception in Call_MutedChanged");
            await ResetInternalAsync();
        }
        finally
        {
            _objLock.Release();
        }
    }

    private async void RemoteAudioStreamInternal_DisposeStarted(object? sender, EventArgs e)
    {
        await ResetAsync();
    }
}
