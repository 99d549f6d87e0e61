/*
 * Exposes recording control and status for one call. It combines three sources: an
 * AcsCallRecordingInfo that tracks the JS recording feature, an optional HTTP-backed provider that
 * performs start, stop, pause and resume, and a notifications helper built on the call's data
 * channel whose flags are merged into the public ACS flags. Commands are serialized by a
 * semaphore, require RecordingRequestState to be Idle, set it to Busy while the provider request
 * runs and return it to Idle afterwards. When a new ACS recording appears, the ID that later
 * commands need is fetched from the provider in the background. InitializeAsync must run before
 * events flow, and DisposeAsync cancels pending requests and lookups.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Recording.Models;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Recording;

internal class CallRecording : ICallRecording, IAsyncDisposable
{
  private readonly ILogger _logger;
  private readonly ICall _call;
  private readonly AcsCallRecordingInfo _acsCallRecordingInfo;
  private readonly CallRecordingProvider? _callRecordingProvider;

  private bool _disposed;

  /// <summary>
  /// Serializes the four command methods so only one provider request runs at a time.
  /// </summary>
  private readonly SemaphoreSlim _objLock = new(1, 1);

  /// <summary>
  /// Token for provider command requests; it is cancelled only on disposal.
  /// </summary>
  private readonly CancellationTokenSource _cancellationTokenSource = new();
  /// <summary>
  /// Replaced each time a new ACS recording appears, so an older ID lookup is cancelled before a
  /// new one begins.
  /// </summary>
  private CancellationTokenSource _getRecordingIdCancellationTokenSource = new();
  private static readonly TimeSpan GetRecordingIdRetryInterval = TimeSpan.FromSeconds(1);
  /// <summary>
  /// With attempts numbered 0 through 4 this allows five lookups.
  /// </summary>
  private static readonly int GetRecordingIdMaxRetryAttempts = 4;

  /// <summary>
  /// ID of the current ACS recording, needed by pause, resume and stop; set by StartAsync or the
  /// background lookup and cleared on stop or when no ACS recording remains.
  /// </summary>
  private string _activeRecordingId = string.Empty;
  /// <summary>
  /// Cached once it is non-blank; see GetServerCallIdAsync.
  /// </summary>
  private string _serverCallId = string.Empty;

  private readonly CallRecordingNotificationsTemporaryFix _callRecordingNotificationsTemporaryFix;

  /// <summary>
  /// Last seen values from the recording info, kept so the handlers can tell real transitions from
  /// repeated notifications.
  /// </summary>
  private bool _internalIsAcsRecordingActive;
  private bool _internalIsRecordingStarted;
  public bool IsAcsRecordingActive { get; private set; }
  public bool IsAcsRecordingStarted { get; private set; }
  /// <summary>
  /// True only when a recording client was supplied; without one, each command logs an error and
  /// does nothing.
  /// </summary>
  public bool IsEnabled { get; }
  public bool IsRecordingStarted { get; private set; }
  public bool IsTeamsRecordingActive { get; private set; }
  public bool IsTeamsRecordingStarted { get; private set; }
  public RecordingRequestState RecordingRequestState { get; private set; }

  public event EventHandler? IsRecordingActiveChanged;
  public event EventHandler? RecordingRequestStateChanged;
  public event EventHandler? RecordingsUpdated;

  public CallRecording(AcsModule acsModule, IJSObjectReference jsCall, ICall call,
    CallRecordingClient? callRecordingClient)
  {
    _logger = Logging.LoggerFactory.CreateLogger<CallRecording>();

    _call = call;
    _acsCallRecordingInfo = new(acsModule, jsCall);
    if (callRecordingClient != null)
    {
      var callRecordingClientValue = callRecordingClient.Value;
      _callRecordingProvider = new CallRecordingProvider(callRecordingClientValue.HttpClient,
        callRecordingClientValue.RequestUri);
    }
    IsEnabled = _callRecordingProvider != null;
    // The helper receives the provider even when it is null, along with the call's data channel.
    _callRecordingNotificationsTemporaryFix = new CallRecordingNotificationsTemporaryFix(this,
      _callRecordingProvider, call.DataChannel);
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
      if (_callRecordingNotificationsTemporaryFix != null)
      {
        _callRecordingNotificationsTemporaryFix.Dispose();
      }

      // Cancelling both sources stops any in-flight provider request and background ID lookup
      // before the recording info is released.
      _getRecordingIdCancellationTokenSource.Cancel();
      _getRecordingIdCancellationTokenSource.Dispose();
      _cancellationTokenSource.Cancel();
      _cancellationTokenSource.Dispose();

      _acsCallRecordingInfo.IsRecordingActiveChanged -= AcsCallRecordingInfo_IsRecordingActiveChanged;
      _acsCallRecordingInfo.RecordingsUpdated -= AcsCallRecordingInfo_RecordingsUpdated;
      await _acsCallRecordingInfo.DisposeAsync().ConfigureAwait(false);

      _disposed = true;
    }
  }

  public async Task InitializeAsync()
  {
    // Handlers are attached before initialization so JS callbacks that fire while the info
    // initializes already reach this class.
    _acsCallRecordingInfo.IsRecordingActiveChanged += AcsCallRecordingInfo_IsRecordingActiveChanged;
    _acsCallRecordingInfo.RecordingsUpdated += AcsCallRecordingInfo_RecordingsUpdated;

    await _acsCallRecordingInfo.InitializeAsync();

    if (_callRecordingNotificationsTemporaryFix != null)
    {
      _callRecordingNotificationsTemporaryFix.Initialize();
    }
  }

  public async Task PauseAsync()
  {
    if (_callRecordingProvider == null)
    {
      _logger.LogError("Provider not configured. Unable to pause recording.");

      return;
    }

    try
    {
      await _objLock.WaitAsync();

      // Pausing needs an ACS recording that exists and is currently started, with no other request
      // pending.
      if (!IsAcsRecordingActive || !IsAcsRecordingStarted || RecordingRequestState != RecordingRequestState.Idle)
      {
        _logger.LogError("Invalid recording state for PauseAsync. Unable to pause recording.");

        return;
      }

      // The server call ID and recording ID checks return before Busy is set, so the state is
      // still Idle when they skip the reset after the finally block.
      var serverCallId = await GetServerCallIdAsync();
      if (string.IsNullOrWhiteSpace(serverCallId))
      {
        _logger.LogError("Invalid server call id. Unable to pause recording.");

        return;
      }
      if (string.IsNullOrWhiteSpace(_activeRecordingId))
      {
        _logger.LogError("Invalid recording id. Unable to pause recording.");

        return;
      }

      UpdateRecordingRequestState(RecordingRequestState.Busy);
      // Uses the disposal token, so disposing this object cancels the request.
      var success = await _callRecordingProvider.PauseAsync(serverCallId, _activeRecordingId, _cancellationTokenSource.Token);
      if (!success)
      {
        _logger.LogError("Error encountered while attempting to pause recording.");
      }
      if (success)
      {
        await _callRecordingNotificationsTemporaryFix.RecordingPausedAsync();
      }
    }
    finally
    {
      _objLock.Release();
    }
    // Runs after the lock is released and returns the Busy state to Idle whether the provider call
    // succeeded or not.
    UpdateRecordingRequestState(RecordingRequestState.Idle);
  }

  public async Task ResumeAsync()
  {
    if (_callRecordingProvider == null)
    {
      _logger.LogError("Provider not configured. Unable to resume recording.");

      return;
    }

    try
    {
      await _objLock.WaitAsync();

      // Resuming needs an ACS recording that exists but is not started, such as a paused one.
      if (!IsAcsRecordingActive || IsAcsRecordingStarted || RecordingRequestState != RecordingRequestState.Idle)
      {
        _logger.LogError("Invalid recording state for ResumeAsync. Unable to resume recording.");

        return;
      }

      var serverCallId = await GetServerCallIdAsync();
      if (string.IsNullOrWhiteSpace(serverCallId))
      {
        _logger.LogError("Invalid server call id. Unable to resume recording.");

        return;
      }
      if (string.IsNullOrWhiteSpace(_activeRecordingId))
      {
        _logger.LogError("Invalid recording id. Unable to resume recording.");

        return;
      }

      UpdateRecordingRequestState(RecordingRequestState.Busy);
      var success = await _callRecordingProvider.ResumeAsync(serverCallId, _activeRecordingId, _cancellationTokenSource.Token);
      if (!success)
      {
        _logger.LogError("Error encountered while attempting to resume recording.");
      }
      if (success)
      {
        await _callRecordingNotificationsTemporaryFix.RecordingResumedAsync();
      }
    }
    finally
    {
      _objLock.Release();
    }
    UpdateRecordingRequestState(RecordingRequestState.Idle);
  }

  public async Task<bool> StartAsync(StartCallRecordingOptions startCallRecordingOptions)
  {
    if (_callRecordingProvider == null)
    {
      _logger.LogError("Provider not configured. Unable to start recording.");

      return false;
    }

    if (!startCallRecordingOptions.IsValid)
    {
      _logger.LogError("Invalid StartCallRecordingOptions. Unable to start recording");

      return false;
    }

    var success = false;
    try
    {
      await _objLock.WaitAsync();

      // Starting needs no active ACS recording, and unlike the other commands it does not need a
      // stored recording ID.
      if (IsAcsRecordingActive || RecordingRequestState != RecordingRequestState.Idle)
      {
        _logger.LogError("Invalid recording state for StartAsync. Unable to start recording.");

        return false;
      }

      var serverCallId = await GetServerCallIdAsync();
      if (string.IsNullOrWhiteSpace(serverCallId))
      {
        _logger.LogError("Invalid server call id. Unable to start recording.");

        return false;
      }

      UpdateRecordingRequestState(RecordingRequestState.Busy);
      var recordingId = await _callRecordingProvider.StartAsync(serverCallId, startCallRecordingOptions,
        _cancellationTokenSource.Token);
      // A blank returned ID counts as failure and keeps whatever ID was stored before.
      success = !string.IsNullOrWhiteSpace(recordingId);
      _activeRecordingId = success ? recordingId! : _activeRecordingId;
      if (!success)
      {
        _logger.LogError("Error encountered while attempting to start recording.");
      }
      if (success)
      {
        await _callRecordingNotificationsTemporaryFix.RecordingStartedAsync();
      }
    }
    finally
    {
      _objLock.Release();
    }
    UpdateRecordingRequestState(RecordingRequestState.Idle);

    // Returns false for every early exit as well as for a failed provider call.
    return success;
  }

  public async Task StopAsync()
  {
    if (_callRecordingProvider == null)
    {
      _logger.LogError("Provider not configured. Unable to stop recording.");

      return;
    }

    try
    {
      await _objLock.WaitAsync();

      // Stopping needs an active ACS recording, whether it is started or paused.
      if (!IsAcsRecordingActive || RecordingRequestState != RecordingRequestState.Idle)
      {
        _logger.LogError("Invalid recording state for StopAsync. Unable to stop recording.");

        return;
      }

      var serverCallId = await GetServerCallIdAsync();
      if (string.IsNullOrWhiteSpace(serverCallId))
      {
        _logger.LogError("Invalid server call id. Unable to stop recording.");

        return;
      }
      if (string.IsNullOrWhiteSpace(_activeRecordingId))
      {
        _logger.LogError("Invalid recording id. Unable to stop recording.");

        return;
      }

      UpdateRecordingRequestState(RecordingRequestState.Busy);
      var success = await _callRecordingProvider.StopAsync(serverCallId, _activeRecordingId, _cancellationTokenSource.Token);
      // After a successful stop the ID is cleared, so a following pause, resume or stop fails the
      // ID check until a new ID is known.
      _activeRecordingId = success ? string.Empty : _activeRecordingId;
      if (!success)
      {
        _logger.LogError("Error encountered while attempting to stop recording.");
      }
      if (success)
      {
        await _callRecordingNotificationsTemporaryFix.RecordingStoppedAsync();
      }
    }
    finally
    {
      _objLock.Release();
    }
    UpdateRecordingRequestState(RecordingRequestState.Idle);
  }

  /// <summary>
  /// Tracks whether any recording, ACS or Teams, is active according to the JS feature, and resets
  /// the request state to Idle when that turns false. IsRecordingStarted also counts the helper's
  /// ACS started flag. The event fires when the value changes, and also on every call while the
  /// helper reports started, even if the value is unchanged.
  /// </summary>
  internal void AcsCallRecordingInfo_IsRecordingActiveChanged(object? sender, EventArgs e)
  {
    if (_internalIsRecordingStarted != _acsCallRecordingInfo.IsRecordingActive)
    {
      _internalIsRecordingStarted = _acsCallRecordingInfo.IsRecordingActive;

      if (!_internalIsRecordingStarted)
      {
        // This also resets recording request state once the start of an ACS recording, or a temporary Teams notification,
        // has ended
        UpdateRecordingRequestState(RecordingRequestState.Idle);
      }
    }

    if (IsRecordingStarted != _internalIsRecordingStarted || _callRecordingNotificationsTemporaryFix.IsAcsRecordingStarted)
    {
      IsRecordingStarted = _internalIsRecordingStarted || _callRecordingNotificationsTemporaryFix.IsAcsRecordingStarted;
      IsRecordingActiveChanged?.Invoke(this, EventArgs.Empty);
    }
  }

  /// <summary>
  /// Runs on every recordings change. When the ACS active flag goes from false to true, the request
  /// state becomes Busy and the background ID lookup restarts, which sets Idle when it finishes;
  /// when it goes from true to false, Idle is set directly. The public flags are then recomputed,
  /// and the helper's flags can report ACS activity that the JS feature has not shown.
  /// </summary>
  internal void AcsCallRecordingInfo_RecordingsUpdated(object? sender, EventArgs e)
  {
    if (_internalIsAcsRecordingActive != _acsCallRecordingInfo.IsAcsRecordingActive)
    {
      _internalIsAcsRecordingActive = _acsCallRecordingInfo.IsAcsRecordingActive;

      if (_internalIsAcsRecordingActive)
      {
        UpdateRecordingRequestState(RecordingRequestState.Busy);

        _getRecordingIdCancellationTokenSource.Cancel();
        _getRecordingIdCancellationTokenSource.Dispose();
        _getRecordingIdCancellationTokenSource = new CancellationTokenSource();
        // Not awaited, so the handler returns at once; the lookup reads its token from the newly
        // created source.
        _ = Task.Run(async () =>
        {
          await GetActiveRecordingIdAsync(_getRecordingIdCancellationTokenSource.Token);
        });
      }
      else
      {
        UpdateRecordingRequestState(RecordingRequestState.Idle);
      }
    }

    IsAcsRecordingActive = _internalIsAcsRecordingActive || _callRecordingNotificationsTemporaryFix.IsAcsRecordingActive;
    IsAcsRecordingStarted = _acsCallRecordingInfo.IsAcsRecordingStarted || _callRecordingNotificationsTemporaryFix.IsAcsRecordingStarted;
    IsTeamsRecordingActive = _acsCallRecordingInfo.IsTeamsRecordingActive;
    IsTeamsRecordingStarted = _acsCallRecordingInfo.IsTeamsRecordingStarted;

    // Once neither source reports an ACS recording as active or started, the stored ID is dropped
    // so a later recording triggers a fresh lookup.
    if (!IsAcsRecordingActive && !IsAcsRecordingStarted)
    {
      _activeRecordingId = string.Empty;
    }

    // Raised every time, even when none of the flags changed.
    RecordingsUpdated?.Invoke(this, EventArgs.Empty);
  }

  internal async Task<string> GetServerCallIdAsync()
  {
    if (!string.IsNullOrWhiteSpace(_serverCallId))
    {
      return _serverCallId;
    }

    // A null result becomes empty and is not cached, so the next call asks the call object again.
    _serverCallId = await _call.GetServerCallIdAsync() ?? string.Empty;

    return _serverCallId;
  }

  private void UpdateRecordingRequestState(RecordingRequestState newRecordingRequestState)
  {
    // The event fires only on a real change; setting Idle while already Idle does nothing.
    if (newRecordingRequestState != RecordingRequestState)
    {
      RecordingRequestState = newRecordingRequestState;
      RecordingRequestStateChanged?.Invoke(this, EventArgs.Empty);
    }
  }

  /// <summary>
  /// Starts a lookup on the current token source without replacing it, so it can run at the same
  /// time as one started by the recordings handler.
  /// </summary>
  internal void TriggerGetActiveRecordingId()
  {
    _ = Task.Run(async () =>
    {
      await GetActiveRecordingIdAsync(_getRecordingIdCancellationTokenSource.Token);
    });
  }

  internal async Task GetActiveRecordingIdAsync(CancellationToken cancellationToken)
  {
    if (_callRecordingProvider == null)
    { return; }

    // The loop ends once an ID is known, after attempt 4 (five lookups in total), or on
    // cancellation. If an ID is already stored, no lookup runs and the state goes straight to
    // Idle.
    for (int retryAttempts = 0;
          string.IsNullOrWhiteSpace(_activeRecordingId)
            && retryAttempts <= GetRecordingIdMaxRetryAttempts
            && !cancellationToken.IsCancellationRequested;
          retryAttempts++)
    {
      if (retryAttempts > 0)
      {
        // Linear backoff: attempt 1 waits 1 second and attempt 4 waits 4 seconds, about 10 seconds
        // across all retries.
        await Task.Delay(GetRecordingIdRetryInterval * retryAttempts, cancellationToken);
      }
      if (cancellationToken.IsCancellationRequested)
      { return; }

      var serverCallId = await GetServerCallIdAsync();
      // A blank server call ID skips the provider call but still uses up an attempt.
      if (!string.IsNullOrWhiteSpace(serverCallId))
      {
        var recordingInfoResponseBody = await _callRecordingProvider.GetActiveRecordingIdAsync(serverCallId, cancellationToken);
        if (!string.IsNullOrWhiteSpace(recordingInfoResponseBody?.RecordingId))
        {
          _activeRecordingId = recordingInfoResponseBody.RecordingId;
        }
      }
    }
    // A cancelled lookup leaves the request state unchanged, because the cancellation came either
    // from disposal or from a newer lookup that sets the state itself.
    if (cancellationToken.IsCancellationRequested)
    { return; }

    if (string.IsNullOrWhiteSpace(_activeRecordingId))
    {
      _logger.LogError("Max retry attempts reached getting recording Id.");
    }
    // Idle is set whether or not an ID was found, so a failed lookup does not leave commands
    // blocked by a Busy state.
    UpdateRecordingRequestState(RecordingRequestState.Idle);
  }
}
