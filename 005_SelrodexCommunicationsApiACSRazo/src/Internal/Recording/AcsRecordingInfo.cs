/*
 * Wraps one JS recording object. The private constructor and CreateRecordingInfoAsync together
 * make sure a callback is registered and DisplayName and State are read before the caller gets the
 * instance. When JS reports a state change, OnRecordingStateChanged re-reads the numeric state,
 * maps it to AcsRecordingState and raises RecordingStateChanged only if the value differs.
 * Disposal removes the callback and then releases both the JS object passed in at creation and the
 * .NET handle.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Recording;

internal class AcsRecordingInfo : IAsyncDisposable
{
  private readonly ILogger _logger;
  private readonly AcsModule _acsModule;
  private readonly IJSObjectReference _jsRecordingInfo;
  private readonly DotNetObjectReference<AcsRecordingInfo> _thisDotNetRef;

  private bool _disposed;

  private readonly Dictionary<string, IJSObjectReference> _jsRecordingInfoCallbacks = [];

  public string DisplayName { get; private set; } = string.Empty;
  public AcsRecordingState State { get; private set; }

  public bool IsRecordingStarted => State == AcsRecordingState.Started;
  /// <summary>
  /// A non-blank display name marks a Teams recording; blank or whitespace means ACS.
  /// </summary>
  public bool IsTeamsRecording => !string.IsNullOrWhiteSpace(DisplayName);

  public event EventHandler? RecordingStateChanged;

  private AcsRecordingInfo(AcsModule acsModule, IJSObjectReference jsRecordingInfo)
  {
    _logger = Logging.LoggerFactory.CreateLogger<AcsRecordingInfo>();
    _acsModule = acsModule;
    _jsRecordingInfo = jsRecordingInfo;
    _thisDotNetRef = DotNetObjectReference.Create(this);
  }

  /// <summary>
  /// The only way to create an instance, so callers never get a wrapper whose state has not been
  /// read.
  /// </summary>
  public static async Task<AcsRecordingInfo> CreateRecordingInfoAsync(AcsModule acsModule, IJSObjectReference jsRecordingInfo)
  {
    var recordingInfo = new AcsRecordingInfo(acsModule, jsRecordingInfo);
    await recordingInfo.InitializeAsync();

    return recordingInfo;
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
      await RemoveCallbacksAsync().ConfigureAwait(false);

      // Releases the JS recording object handed in at creation, so callers must not use that
      // reference afterwards.
      await _jsRecordingInfo.DisposeAsync().ConfigureAwait(false);
      _thisDotNetRef.Dispose();

      _disposed = true;
    }
  }

  /*
  Callback events
  */

  [JSInvokable]
  public async Task OnRecordingStateChanged()
  {
    var changed = false;

    // Guards against a JS callback arriving after disposal.
    if (_disposed) { return; }

    var state = await GetRecordingStateAsync();
    _logger.LogDebug("RecordingInfo: OnRecordingStateChanged: {state}", state);

    // Only a real transition raises the event; a repeated notification with the same state is
    // ignored.
    if (state != State)
    {
      State = state;
      changed = true;
    }

    if (changed)
    {
      RecordingStateChanged?.Invoke(this, EventArgs.Empty);
    }
  }

  /*
  End of callback events
  */

  private async Task InitializeAsync()
  {
    // The callback is registered before the state is read, so a change during initialization is
    // still delivered.
    await AddCallbacksAsync();

    DisplayName = await GetDisplayNameAsync();
    State = await GetRecordingStateAsync();
  }

  /*
  #region Helpers
  */

  private async Task AddCallbacksAsync()
  {
    var jsCallback = await _acsModule.AddCallbackAsync<AcsRecordingInfo>(_jsRecordingInfo,
      "recordingStateChanged", _thisDotNetRef, "OnRecordingStateChanged", true);
    _jsRecordingInfoCallbacks.Add("recordingStateChanged", jsCallback);
  }

  private async Task RemoveCallbacksAsync()
  {
    foreach (var item in _jsRecordingInfoCallbacks)
    {
      var type = item.Key;
      var jsCallback = item.Value;

      await _acsModule.RemoveCallbackAsync(_jsRecordingInfo, type, jsCallback);
      await jsCallback.DisposeAsync();
    }
    _jsRecordingInfoCallbacks.Clear();
  }

  private async Task<string> GetDisplayNameAsync()
  {
    // If the value comes back null, IsTeamsRecording still treats it as blank.
    return await _acsModule.GetPropertyAsync<string>(_jsRecordingInfo, "displayName");
  }

  private async Task<AcsRecordingState> GetRecordingStateAsync()
  {
    // JS reports the state as an integer, for example 2 becomes Paused through the mapping below.
    var intValue = await _acsModule.GetPropertyAsync<int>(_jsRecordingInfo, "state");
    var recordingState = MapAcsRecordingStateToEnum(intValue);

    return recordingState;
  }

  private static AcsRecordingState MapAcsRecordingStateToEnum(int acsRecordingState)
  {
    AcsRecordingState recordingState;

    switch (acsRecordingState)
    {
      case 0: // None
        recordingState = AcsRecordingState.None;
        break;
      case 1: // Started
        recordingState = AcsRecordingState.Started;
        break;
      case 2: // Paused
        recordingState = AcsRecordingState.Paused;
        break;
      case 3: // Ended
        recordingState = AcsRecordingState.Ended;
        break;
      // Any value outside 0 to 3 falls back to None, so an unknown state is never treated as
      // started.
      default:
        recordingState = AcsRecordingState.None;
        break;
    }

    return recordingState;
  }

  /*
  #end region
  */
}
