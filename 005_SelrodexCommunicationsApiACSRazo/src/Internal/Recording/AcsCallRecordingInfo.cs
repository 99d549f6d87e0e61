/*
 * Mirrors a call's JavaScript recording feature in .NET. InitializeAsync fetches the feature
 * object for the call, registers two JS callbacks that call back into this instance, reads the
 * current active flag and builds one AcsRecordingInfo per JS recording. Later JS events refresh
 * that cached state and raise IsRecordingActiveChanged or RecordingsUpdated, and each recording's
 * own state change is forwarded as RecordingsUpdated. The ACS and Teams flags are computed on
 * demand from the current recording list. Disposal unregisters the callbacks before releasing the
 * recordings and JS references, and the handlers return early once disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Recording;

internal class AcsCallRecordingInfo : IAsyncDisposable
{
  private readonly ILogger _logger;
  private readonly AcsModule _acsModule;
  /// <summary>
  /// The JS call object is used here only to fetch the recording feature, and this class does not
  /// dispose it.
  /// </summary>
  private readonly IJSObjectReference _jsCall;
  /// <summary>
  /// Handle given to JS so the registered callbacks can reach the [JSInvokable] methods; it is
  /// disposed last during cleanup.
  /// </summary>
  private readonly DotNetObjectReference<AcsCallRecordingInfo> _thisDotNetRef;

  /// <summary>
  /// Null until InitializeAsync runs; the helpers check it and do nothing while it is null.
  /// </summary>
  private IJSObjectReference? _jsCallRecording;
  private bool _disposed;

  /// <summary>
  /// Keyed by JS event name, so a second InitializeAsync call would throw from Dictionary.Add on
  /// the duplicate key.
  /// </summary>
  private readonly Dictionary<string, IJSObjectReference> _jsCallRecordingCallbacks = [];
  private readonly List<AcsRecordingInfo> _recordings = [];

  /// <summary>
  /// A recording counts as ACS when its display name is blank, so these properties split
  /// _recordings into ACS and Teams entries; the Started variants also require the recording's
  /// state to be Started.
  /// </summary>
  public bool IsAcsRecordingActive => _recordings.Any(recordingInfo => !recordingInfo.IsTeamsRecording);
  public bool IsAcsRecordingStarted => _recordings.Any(recordingInfo => !recordingInfo.IsTeamsRecording
    && recordingInfo.IsRecordingStarted);
  /// <summary>
  /// Unlike the computed flags, this is a cached copy of the JS isRecordingActive property, set in
  /// InitializeAsync and refreshed by OnIsRecordingActiveChanged.
  /// </summary>
  public bool IsRecordingActive { get; private set; }
  public bool IsTeamsRecordingActive => _recordings.Any(recordingInfo => recordingInfo.IsTeamsRecording);
  public bool IsTeamsRecordingStarted => _recordings.Any(recordingInfo => recordingInfo.IsTeamsRecording
    && recordingInfo.IsRecordingStarted);
  public IReadOnlyList<AcsRecordingInfo> Recordings => _recordings;

  public event EventHandler? IsRecordingActiveChanged;
  public event EventHandler? RecordingsUpdated;

  public AcsCallRecordingInfo(AcsModule acsModule, IJSObjectReference jsCall)
  {
    _logger = Logging.LoggerFactory.CreateLogger<AcsCallRecordingInfo>();
    _acsModule = acsModule;
    _jsCall = jsCall;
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
      // Callbacks are removed first so JS stops calling into this object while its recordings and
      // references are being released.
      await RemoveCallbacksAsync().ConfigureAwait(false);

      foreach (var recording in _recordings)
      {
        recording.RecordingStateChanged -= RecordingInfo_RecordingStateChanged;
        await recording.DisposeAsync().ConfigureAwait(false);
      }
      _recordings.Clear();

      if (_jsCallRecording != null)
      {
        await _jsCallRecording.DisposeAsync().ConfigureAwait(false);
      }
      _thisDotNetRef.Dispose();

      _disposed = true;
    }
  }

  public async Task InitializeAsync()
  {
    // Callbacks are added before the initial reads, so a change that arrives during initialization
    // still reaches the handlers.
    _jsCallRecording = await _acsModule.InvokeAsync<IJSObjectReference>("getCallRecordingFeature", _jsCall);

    await AddCallbacksAsync();

    IsRecordingActive = await GetIsRecordingActiveAsync();

    await GetRecordingsAsync();
  }

  /*
  Callback events
  */

  [JSInvokable]
  public async Task OnIsRecordingActiveChanged()
  {
    var changed = false;

    // JS can still deliver a callback after disposal; returning early avoids touching released
    // references.
    if (_disposed) { return; }

    var isRecordingActive = await GetIsRecordingActiveAsync();
    _logger.LogDebug("CallRecordingInfo: OnIsRecordingActiveChanged: {isRecordingActive}", isRecordingActive);

    // The event fires only on a real change; a repeated true notification while already true
    // raises nothing.
    if (isRecordingActive != IsRecordingActive)
    {
      IsRecordingActive = isRecordingActive;
      changed = true;
    }

    if (changed)
    {
      IsRecordingActiveChanged?.Invoke(this, EventArgs.Empty);
    }
  }

  [JSInvokable]
  public async Task OnRecordingsUpdated(IJSObjectReference jsRecordingsUpdatedEventArgs)
  {
    var changes = false;

    if (_disposed) { return; }

    var jsAddedRecordings = await _acsModule.GetArrayPropertyAsync(jsRecordingsUpdatedEventArgs, "added");
    var jsRemovedRecordings = await _acsModule.GetArrayPropertyAsync(jsRecordingsUpdatedEventArgs, "removed");

    // The added and removed entries only signal that something changed; the list is rebuilt from
    // the feature's full recordings array, so these references are released right away.
    foreach (var jsAddedRecording in jsAddedRecordings)
    {
      // AcsRecordingInfo instances are disposed and recreated in the GetRecordingsAsync method
      await jsAddedRecording.DisposeAsync();
      changes = true;
    }

    foreach (var jsRemovedRecording in jsRemovedRecordings)
    {
      await jsRemovedRecording.DisposeAsync();
      changes = true;
    }

    // If both arrays are empty, neither the rebuild nor the event happens.
    if (changes)
    {
      await GetRecordingsAsync();
      RecordingsUpdated?.Invoke(this, EventArgs.Empty);
    }
  }

  /*
  End of callback events
  */

  private async Task AddCallbacksAsync()
  {
    if (_jsCallRecording != null)
    {
      var jsCallback = await _acsModule.AddCallbackAsync<AcsCallRecordingInfo>(_jsCallRecording,
        "isRecordingActiveChanged", _thisDotNetRef, "OnIsRecordingActiveChanged", true);
      _jsCallRecordingCallbacks.Add("isRecordingActiveChanged", jsCallback);

      jsCallback = await _acsModule.AddCallbackAsync<AcsCallRecordingInfo>(_jsCallRecording,
        "recordingsUpdated", _thisDotNetRef, "OnRecordingsUpdated", true);
      _jsCallRecordingCallbacks.Add("recordingsUpdated", jsCallback);
    }
  }

  private async Task RemoveCallbacksAsync()
  {
    if (_jsCallRecording != null)
    {
      foreach (var item in _jsCallRecordingCallbacks)
      {
        var type = item.Key;
        var jsCallback = item.Value;

        await _acsModule.RemoveCallbackAsync(_jsCallRecording, type, jsCallback);
        await jsCallback.DisposeAsync();
      }
      _jsCallRecordingCallbacks.Clear();
    }
  }

  /// <summary>
  /// Returns false while the feature has not been fetched.
  /// </summary>
  private async Task<bool> GetIsRecordingActiveAsync()
  {
    var isRecordingActive = false;

    if (_jsCallRecording != null)
    {
      isRecordingActive = await _acsModule.GetPropertyAsync<bool>(_jsCallRecording, "isRecordingActive");
    }

    return isRecordingActive;
  }

  private async Task GetRecordingsAsync()
  {
    // Rebuilds from scratch: each old wrapper is unsubscribed before it is disposed, so it stops
    // raising events before its JS reference is released.
    foreach (var recording in _recordings)
    {
      recording.RecordingStateChanged -= RecordingInfo_RecordingStateChanged;
      await recording.DisposeAsync();
    }
    _recordings.Clear();

    if (_jsCallRecording != null)
    {
      var jsRecordings = await _acsModule.GetArrayPropertyAsync(_jsCallRecording, "recordings");

      foreach (var jsRecording in jsRecordings)
      {
        // Each wrapper registers its own state callback and reads its display name and state
        // before it is added.
        var recordingInfo = await AcsRecordingInfo.CreateRecordingInfoAsync(_acsModule, jsRecording);
        recordingInfo.RecordingStateChanged += RecordingInfo_RecordingStateChanged;
        _recordings.Add(recordingInfo);
      }
    }
  }

  /// <summary>
  /// Per-recording transitions such as Started to Paused are surfaced as RecordingsUpdated so
  /// listeners recompute the started flags.
  /// </summary>
  private void RecordingInfo_RecordingStateChanged(object? sender, EventArgs e)
  {
    RecordingsUpdated?.Invoke(this, EventArgs.Empty);
  }
}
