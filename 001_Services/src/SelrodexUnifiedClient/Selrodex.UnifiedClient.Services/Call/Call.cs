/*
 * Wraps one ACS call, keeping local copies of its state (call state, scenario, mute, screen
 * sharing, dominant speakers, participant count) and passing every change on to CallService
 * together with the call's Id. Commands go either straight to the underlying ICall, to a
 * per-participant RemoteParticipant wrapper looked up by user id, or to RemoteParticipantControl.
 * Local camera and screen-share streams are wrapped as LocalVideoStream objects only while their
 * default view is rendering. Stream-list and renderer events tear these wrappers down and rebuild
 * them. Disposal releases participant and stream wrappers, detaches the call's event handlers and
 * disposes the feature objects, and a flag makes repeat calls return at once.
 */
using System.Collections;
using AutoMapper;
using Selrodex.CommunicationsApi.ACS.RazorLib;
using Selrodex.UnifiedClient.Services.Models.Call;
using Microsoft.JSInterop;

using ICall = Selrodex.CommunicationsApi.ACS.RazorLib.ICall;
using CallInformationScenario = Selrodex.UnifiedClient.Services.Models.Call.CallInformationScenario;
using CallState = Selrodex.UnifiedClient.Services.Models.Call.CallState;
using LocalRecordingRequest = Selrodex.UnifiedClient.Services.Models.Call.LocalRecordingRequest;
using OutgoingVideoMediaStats = Selrodex.CommunicationsApi.ACS.RazorLib.OutgoingVideoMediaStats;
using SpotlightedParticipant = Selrodex.UnifiedClient.Services.Models.Call.SpotlightedParticipant;
using VideoDeviceInfo = Selrodex.CommunicationsApi.ACS.RazorLib.VideoDeviceInfo;

namespace Selrodex.UnifiedClient.Services.Call;

internal partial class Call(
  IMapper mapper,
  CallService callService,
  ICall acsCall)
  : IAsyncDisposable
{
  /// <summary>
  /// Receives every change notification raised here; most calls pass Id so the service can read the
  /// updated property back from this call.
  /// </summary>
  private readonly CallService _callService = callService;
  private readonly ClosedCaptions _closedCaptions;
  private readonly CustomClosedCaptions _customClosedCaptions;
  private readonly CallRecording _callRecording;
  private readonly CallTranscription _callTranscription;
  private readonly LocalCallRecording _localCallRecording;
  private readonly RemoteParticipantControl _remoteParticipantControl;
  private readonly IMapper _mapper = mapper;
  private readonly ICall _acsCall = acsCall;
  /// <summary>
  /// Keyed by remote participant Id. Entries are added and removed in
  /// AcsCall_RemoteParticipantsUpdated and cleared on dispose. Lookups by user id in the mute and
  /// spotlight methods silently do nothing for unknown ids.
  /// </summary>
  private readonly Dictionary<string, RemoteParticipant> _remoteParticipants = new();
  private List<SpotlightedParticipant> _spotlightedParticipants = new();
  /// <summary>
  /// The raw ACS stream is held separately from the LocalVideoStream wrapper: the raw stream is
  /// kept as soon as it appears so its RendererUpdated subscription stays live, while the wrapper
  /// exists only while the view is rendering.
  /// </summary>
  private ILocalVideoStream? _acsLocalVideoStream = null;
  private ILocalVideoStream? _acsLocalScreenShareVideoStream = null;
  /// <summary>
  /// Set only after every step of DisposeAsyncCore has completed, so an exception partway through
  /// leaves it false and a later call runs the whole sequence again.
  /// </summary>
  private bool _disposed;

  public CallRecording CallRecording => _callRecording;

  public CallTranscription CallTranscription => _callTranscription;

  public CallInformationScenario CallScenario { get; private set; }

  public CallState CallState { get; private set; }

  public ClosedCaptions ClosedCaptions => _closedCaptions;

  public CustomClosedCaptions CustomClosedCaptions => _customClosedCaptions;

  public IReadOnlyList<string> DominantSpeakers { get; private set; }

  /// <summary>
  /// Both GroupId and Id fall back to an empty string when there is no underlying call.
  /// </summary>
  public string GroupId => _acsCall?.GroupId ?? string.Empty;

  public string Id => _acsCall?.Id ?? string.Empty;

  public CallInfo? Info { get; private set; }

  public bool IsMuted { get; private set; }

  public bool IsScreenSharingOn { get; private set; }

  public LocalCallRecording LocalCallRecording => _localCallRecording;

  public LocalVideoStream? LocalVideoStream { get; private set; }

  public LocalVideoStream? LocalScreenShareVideoStream { get; private set; }

  /// <summary>
  /// Reads through to the call's latest media stats sample on each access, so the list can change
  /// between reads.
  /// </summary>
  public List<OutgoingVideoMediaStats> OutgoingVideoMediaStats => _acsCall.MediaStatsReportSample.OutgoingVideoMediaStats;

  public RemoteParticipantControl RemoteParticipantControl => _remoteParticipantControl;

  /// <summary>
  /// Builds a new list on every read from the dictionary's current wrappers, so callers get a
  /// snapshot and cannot change the dictionary through it.
  /// </summary>
  public List<RemoteParticipantInfo> RemoteParticipantInfos { get => CreateRemoteParticipantInfosList(); }

  public IReadOnlyList<SpotlightedParticipant> SpotlightedParticipants => _spotlightedParticipants.AsReadOnly();

  public int TotalParticipantCount { get; private set; }

  public CommunicationsApi.ACS.RazorLib.IDataChannel DataChannel { get => _acsCall.DataChannel; }

  public async ValueTask DisposeAsync()
  {
    // Standard async dispose pattern: the real work is in the overridable DisposeAsyncCore, then
    // finalization is suppressed.
    await DisposeAsyncCore().ConfigureAwait(false);

    GC.SuppressFinalize(this);
  }

  protected virtual async ValueTask DisposeAsyncCore()
  {
    // Makes a second dispose a no-op, so wrappers and feature objects are never disposed twice.
    if (_disposed)
    {
      return;
    }

    // Participant wrappers are disposed before the dictionary is cleared, so each one can release
    // its own resources while it is still reachable.
    foreach (var remoteParticipant in _remoteParticipants.Values)
    {
      await remoteParticipant.DisposeAsync();
    }

    _remoteParticipants.Clear();

    if (_acsLocalVideoStream is not null)
    {
      // The handler is detached before the reference is dropped; otherwise a late renderer event
      // could build a new wrapper on a disposed call.
      _acsLocalVideoStream.DefaultView.RendererUpdated -= LocalVideoStream_DefaultView_RendererUpdated;
      _acsLocalVideoStream = null;
    }

    if (LocalVideoStream is not null)
    {
      // The wrapper is disposed first, then its info handler is detached and the property is
      // cleared, matching the order used in UpdateLocalVideoStreamAsync.
      await LocalVideoStream.DisposeAsync().ConfigureAwait(false);
      LocalVideoStream.LocalVideoStreamInfoUpdated -= LocalVideoStream_LocalVideoStreamInfoUpdated;
      LocalVideoStream = null;
    }

    if (_acsLocalScreenShareVideoStream is not null)
    {
      _acsLocalScreenShareVideoStream.DefaultView.RendererUpdated -= LocalScreenShareVideoStream_DefaultView_RendererUpdated;
      _acsLocalScreenShareVideoStream = null;
    }

    if (LocalScreenShareVideoStream is not null)
    {
      await LocalScreenShareVideoStream.DisposeAsync().ConfigureAwait(false);
      LocalScreenShareVideoStream = null;
    }

    // Detaching every call-level handler stops the ICall from calling into this object once it is
    // disposed.
    _acsCall.DominantSpeakersChanged -= AcsCall_DominantSpeakersChanged;
    _acsCall.StateChanged -= AcsCall_CallStateChanged;
    _acsCall.IsScreenSharingOnChanged -= AcsCall_IsScreenSharingOnChanged;
    _acsCall.RemoteParticipantsUpdated -= AcsCall_RemoteParticipantsUpdated;
    _acsCall.LocalVideoStreamsUpdated -= AcsCall_LocalVideoStreamsUpdated;
    _acsCall.MediaStatsReportSampleUpdated -= AcsCall_MediaStatsReportSampleUpdated;
    _acsCall.MutedChanged -= AcsCall_MutedChanged;
    _acsCall.MutedByOthers -= AcsCall_MutedByOthers;
    _acsCall.SpotlightChanged -= AcsCall_SpotlightChanged;
    _acsCall.TotalParticipantCountChanged -= AcsCall_TotalParticipantCountChanged;
    _acsCall.UserFacingDiagnosticsForMedia -= AcsCall_UserFacingDiagnosticsForMedia;

    _customClosedCaptions.Dispose();
    _closedCaptions.Dispose();
    _callRecording.Dispose();
    _localCallRecording.Dispose();
    _remoteParticipantControl.Dispose();
    _disposed = true;
  }

  public async Task<string> GetServerCallIdAsync() { return await _acsCall.GetServerCallIdAsync(); }

  /// <summary>
  /// The user id string is turned into a CommunicationIdentifier by CommunicationIdentifier.Parse
  /// before it is handed to the call.
  /// </summary>
  public async Task AddParticipantAsync(string acsUserId) { await _acsCall.AddParticipantAsync(CommunicationIdentifier.Parse(acsUserId)); }

  public async Task HangUpAsync() { await _acsCall.HangUpAsync(); }

  public async Task MuteAsync() { await _acsCall.MuteAsync(); }

  public async Task UnmuteAsync() { await _acsCall.UnmuteAsync(); }

  public async Task MuteAllRemoteParticipantsAsync() { await _acsCall.MuteAllRemoteParticipantsAsync(); }

  public async Task MuteRemoteParticipantAsync(string userId)
  {
    if (_remoteParticipants.TryGetValue(userId, out var remoteParticipant))
    {
      await remoteParticipant.MuteAsync();
    }
  }

  /// <summary>
  /// Only the raw camera stream is stopped here. The wrapper is torn down later, when the call
  /// raises LocalVideoStreamsUpdated with the removed stream.
  /// </summary>
  public async Task StopLocalVideoStreamAsync()
  {
    if (_acsLocalVideoStream is not null)
    {
      await _acsCall.StopLocalVideoStreamAsync(_acsLocalVideoStream);
    }
  }

  public async Task StartLocalVideoStreamAsync(VideoDeviceInfo acsVideoDeviceInfo)
  {
    await _acsCall.StartLocalVideoStreamAsync(acsVideoDeviceInfo);
  }

  public async Task StartLocalVideoStreamAsync(IRawMediaStream rawMediaStream)
  {
    await _acsCall.StartLocalVideoStreamAsync(rawMediaStream);
  }

  public async Task StartLocalScreenSharingAsync()
  {
    await _acsCall.StartLocalScreenSharingAsync();
  }

  public async Task StartLocalScreenSharingAsync(IRawMediaStream rawMediaStream)
  {
    await _acsCall.StartLocalScreenSharingAsync(rawMediaStream);
  }

  public async Task StopLocalScreenSharingAsync()
  {
    await _acsCall.StopLocalScreenSharingAsync();
  }

  public async Task SwitchSourceAsync(VideoDeviceInfo acsVideoDeviceInfo)
  {
    // Switching is done only when the current wrapper is a camera stream. With no rendering
    // camera, or a wrapper of another type, the call does nothing.
    if (LocalVideoStream is not null && LocalVideoStream.MediaStreamType == Models.Call.MediaStreamType.Video)
    {
      await LocalVideoStream.SwitchSourceAsync(acsVideoDeviceInfo);
    }
  }

  public async Task StartFlashlightAsync()
  {
    // Does nothing unless a rendering camera wrapper exists. StopFlashlightAsync below follows the
    // same rule.
    if (LocalVideoStream is not null)
    {
      await LocalVideoStream.StartFlashlightAsync();
    }
  }

  public async Task StopFlashlightAsync()
  {
    if (LocalVideoStream is not null)
    {
      await LocalVideoStream.StopFlashlightAsync();
    }
  }

  public async Task SetVideoConstraintsAsync(VideoConstraints acsVideoConstraints) { await _acsCall.SetVideoConstraintsAsync(acsVideoConstraints); }

  public async Task StartSpotlightAsync() { await _acsCall.StartSpotlightAsync(); }

  public async Task StopSpotlightAsync() { await _acsCall.StopSpotlightAsync(); }

  public async Task StartRemoteSpotlightAsync(string userId)
  {
    if (_remoteParticipants.TryGetValue(userId, out var remoteParticipant))
    {
      await remoteParticipant.StartSpotlightAsync();
    }
  }

  public async Task StopRemoteSpotlightAsync(string userId)
  {
    if (_remoteParticipants.TryGetValue(userId, out var remoteParticipant))
    {
      await remoteParticipant.StopSpotlightAsync();
    }
  }

  public async Task StopSpotlightAllParticipantsAsync() { await _acsCall.StopSpotlightAllParticipantsAsync(); }

  public async Task<string> CaptureSnapshotAsync(string participantId, Models.Call.MediaStreamType streamType, bool isLocal, Models.Camera.CameraFlash cameraFlash, IJSObjectReference jsImageCache)
  {
    try
    {
      // The model enums for stream type and flash are mapped to their ACS counterparts through
      // AutoMapper before the snapshot call.
      return await _acsCall.GetSnapshotAsync(participantId, _mapper.Map<CommunicationsApi.ACS.RazorLib.MediaStreamType>(streamType), isLocal, _mapper.Map<CommunicationsApi.ACS.RazorLib.CameraFlash>(cameraFlash), jsImageCache);
    }
    catch (Exception ex)
    {
      // Any failure, including a mapping failure, is written to the console and swallowed, so an
      // empty string is the only sign of failure the caller gets.
      Console.WriteLine(ex.ToString());
    }

    return string.Empty;
  }

  public async Task RejectLocalRecordingRequestAsync()
  {
    // The local-recording and participant-control methods that follow all delegate directly to
    // RemoteParticipantControl.
    await _remoteParticipantControl.RejectLocalRecordingRequestAsync();
  }

  public async Task SendStartLocalRecordingRequestAsync(string participantId, bool localAudio, bool remoteAudio, bool screenShare)
  {
    await _remoteParticipantControl.SendStartLocalRecordingRequestAsync(participantId, localAudio, remoteAudio, screenShare);
  }

  public async Task SendStopLocalRecordingRequestAsync(string participantId)
  {
    await _remoteParticipantControl.SendStopLocalRecordingRequestAsync(participantId);
  }

  public async Task RejectMicrophoneControlRequestAsync()
  {
    await _remoteParticipantControl.RejectMicrophoneControlRequestAsync();
  }

  public async Task UnmuteRemoteParticipantAsync(string participantId)
  {
    await _remoteParticipantControl.UnmuteRemoteParticipantAsync(participantId);
  }

  public async Task RejectCameraControlRequestAsync()
  {
    await _remoteParticipantControl.RejectCameraControlRequestAsync();
  }

  public async Task EnableRemoteParticipantCameraAsync(string participantId)
  {
    await _remoteParticipantControl.EnableRemoteParticipantCameraAsync(participantId);
  }

  public async Task DisableRemoteParticipantCameraAsync(string participantId)
  {
    await _remoteParticipantControl.DisableRemoteParticipantCameraAsync(participantId);
  }

  public async Task RejectFlashlightControlRequestAsync()
  {
    await _remoteParticipantControl.RejectFlashlightControlRequestAsync();
  }

  public async Task EnableRemoteParticipantFlashlightAsync(string participantId)
  {
    await _remoteParticipantControl.EnableRemoteParticipantFlashlightAsync(participantId);
  }

  public async Task DisableRemoteParticipantFlashlighAsync(string participantId)
  {
    await _remoteParticipantControl.DisableRemoteParticipantFlashlightAsync(participantId);
  }

  public async Task RequestRemoteVideoStreamInitializationAsync(IEnumerable<string> ids)
  {
    await _acsCall.RequestRemoteVideoStreamInitializationAsync(ids);
  }

  /// <summary>
  /// Called back by RemoteParticipant wrappers, which receive this call in their constructor.
  /// Updates for user ids no longer in the dictionary, for example after removal, are dropped. Both
  /// lists are passed as null here, unlike the membership path below, which passes lists.
  /// </summary>
  internal void HandleRemoteParticipantUpdated(string userId)
  {
    if (_remoteParticipants.ContainsKey(userId))
    {
      _callService.HandleRemoteParticipantsUpdated(Id, null, null);
    }
  }

  /// <summary>
  /// Uses the same membership check, so video stream updates from removed participants are not
  /// forwarded.
  /// </summary>
  internal void HandleRemoteVideoStreamsUpdated(string userId)
  {
    if (_remoteParticipants.ContainsKey(userId))
    {
      _callService.HandleRemoteVideoStreamsUpdated(Id);
    }
  }

  /// <summary>
  /// The callbacks in this group only add this call's Id and forward the event to CallService.
  /// </summary>
  internal void HandleClosedCaptionsInfoUpdated()
  {
    _callService.HandleClosedCaptionsInfoUpdated(Id);
  }

  internal void HandleClosedCaptionsReceived(ClosedCaptionsReceivedInfo closedCaptionsReceivedInfo)
  {
    _callService.HandleClosedCaptionsReceived(Id, closedCaptionsReceivedInfo);
  }

  internal void HandleCustomClosedCaptionsInfoUpdated()
  {
    _callService.HandleCustomClosedCaptionsInfoUpdated(Id);
  }

  internal void HandleCallRecordingInfoUpdated()
  {
    _callService.HandleCallRecordingInfoUpdated(Id);
  }

  internal async Task HandleLocalCallRecordingInfoUpdatedAsync(string recordingId = "")
  {
    await _callService.HandleLocalCallRecordingInfoUpdatedAsync(Id, recordingId);
  }

  internal void HandleLocalCallRecordingBlobDataAvailable(string recordingBlobUrl, string recordingId)
  {
    // Unlike its neighbours, this forwarder does not pass Id; the recording is identified by
    // recordingId alone.
    _callService.HandleLocalCallRecordingBlobDataAvailable(recordingBlobUrl, recordingId);
  }

  internal void HandleParticipantControlCapabilitiesUpdated()
  {
    _callService.HandleParticipantControlCapabilitiesUpdated(Id);
  }

  internal void HandleLocalRecordingParticipantsUpdated()
  {
    _callService.HandleLocalRecordingParticipantsUpdated(Id);
  }

  /// <summary>
  /// A Stop request stops local recording at once, without asking the user. Every other request
  /// type is raised as a notification. Because the method is async void, the event source returns
  /// before the stop finishes.
  /// </summary>
  internal async void HandleLocalRecordingRequestReceived(LocalRecordingRequest localRecordingRequest)
  {
    if (localRecordingRequest.RequestType == Models.Call.LocalRecordingRequestType.Stop)
    {
      await _callService.StopLocalRecordingAsync();
    }
    else
    {
      _callService.RaiseLocalRecordingRequestNotification(Id, localRecordingRequest);
    }
  }

  internal void HandleMicrophoneEnabledStatesUpdated()
  {
    _callService.HandleMicrophoneEnabledStatesUpdated(Id);
  }

  internal void HandleMicrophoneControlRequestReceived(ParticipantControlEnableRequest request)
  {
    // Only enable requests reach the service. A disable request for the microphone is ignored
    // here, unlike the camera and flashlight handlers.
    if (request.Enable == true)
    {
      _callService.RaiseMicrophoneControlRequestNotification(Id, request);
    }
  }

  internal void HandleCameraEnabledStatesUpdated()
  {
    _callService.HandleCameraEnabledStatesUpdated(Id);
  }

  /// <summary>
  /// An enable request is raised to the user as a notification. A disable request stops the local
  /// camera through the service first and only then calls RejectCameraControlRequestAsync.
  /// </summary>
  internal async void HandleCameraControlRequestReceived(ParticipantControlEnableRequest request)
  {
    if (request.Enable == true)
    {
      _callService.RaiseCameraControlRequestNotification(Id, request);
    }
    else
    {
      await _callService.StopLocalVideoStreamAsync();
      await _remoteParticipantControl.RejectCameraControlRequestAsync();
    }
  }

  internal void HandleFlashlightEnabledStatesUpdated()
  {
    _callService.HandleFlashlightEnabledStatesUpdated(Id);
  }

  /// <summary>
  /// Same pattern as the camera handler: enable becomes a notification, while disable turns off the
  /// flashlight first and then calls RejectFlashlightControlRequestAsync.
  /// </summary>
  internal async void HandleFlashlightControlRequestReceived(ParticipantControlEnableRequest request)
  {
    if (request.Enable == true)
    {
      _callService.RaiseFlashlightControlRequestNotification(Id, request);
    }
    else
    {
      await _callService.StopFlashlightAsync();
      await _remoteParticipantControl.RejectFlashlightControlRequestAsync();
    }
  }

  private void AcsCall_CallScenarioChanged(object? sender, CallScenarioChangedEventArgs e)
  {
    // The ACS scenario is mapped into the model enum and stored before the service is notified,
    // because the service reads CallScenario back by Id.
    CallScenario = _mapper.Map<CallInformationScenario>(e.CallScenario);
    _callService.HandleCallScenarioUpdated(Id);
  }

  private void AcsCall_DominantSpeakersChanged(object? sender, DominantSpeakersChangedEventArgs e)
  {
    // Each state handler stores the new value before notifying, so the service never reads a stale
    // property.
    DominantSpeakers = e.DominantSpeakers;
    _callService.UpdateDominantSpeakers(Id);
  }

  private void AcsCall_MediaStatsReportSampleUpdated(object? sender, EventArgs e) { _callService.HandleMediaStatsReportSampleUpdated(Id); }

  private void AcsCall_MutedChanged(object? sender, CallMutedChangedEventArgs e)
  {
    IsMuted = e.IsMuted;
    // This notification carries no Id, unlike the other state handlers.
    _callService.UpdateMuteState();
  }

  private void AcsCall_MutedByOthers(object? sender, EventArgs e) { _callService.HandleMutedByOthers(Id); }

  private async void AcsCall_CallStateChanged(object? sender, CallStateChangedEventArgs e)
  {
    // The mapped state is stored before the awaited service update. Since this is async void, the
    // event source continues before UpdateCallStateAsync completes.
    CallState = _mapper.Map<CallState>(e.State);
    await _callService.UpdateCallStateAsync(Id);
  }

  private void AcsCall_IsScreenSharingOnChanged(object? sender, IsScreenSharingOnChangedEventArgs e)
  {
    IsScreenSharingOn = e.IsScreenSharingOn;
    _callService.UpdateIsScreenSharingOn(Id);
  }

  /// <summary>
  /// Removals are processed before additions, so an id that leaves and rejoins in one event has its
  /// old wrapper removed before the new one is added. For example, removed [A] and added [A, B]
  /// gives a fresh A and B, with the service told added [A, B] and removed [A]. Removed ids that
  /// are not tracked are skipped. The service is called only if something actually changed.
  /// </summary>
  private async void AcsCall_RemoteParticipantsUpdated(object? sender, RemoteParticipantsUpdatedEventArgs e)
  {
    var anyUpdated = false;

    var removed = new List<RemoteParticipantInfo>();
    foreach (var acsRemoteParticipant in e.Removed)
    {
      if (_remoteParticipants.TryGetValue(acsRemoteParticipant.Id, out var remoteParticipantInternal))
      {
        // Dispose happens before removal, and the removed list holds the Info of the wrapper that
        // was just disposed.
        await remoteParticipantInternal.DisposeAsync();
        _remoteParticipants.Remove(remoteParticipantInternal.Id);
        removed.Add(remoteParticipantInternal.Info);
        anyUpdated = true;
      }
    }

    var added = new List<RemoteParticipantInfo>();
    foreach (var acsRemoteParticipant in e.Added)
    {
      // Each new wrapper gets this call, so its later updates come back through
      // HandleRemoteParticipantUpdated and HandleRemoteVideoStreamsUpdated.
      var remoteParticipant = new RemoteParticipant(_mapper, this, acsRemoteParticipant);
      _remoteParticipants.Add(remoteParticipant.Id, remoteParticipant);
      added.Add(remoteParticipant.Info);
      anyUpdated = true;
    }

    if (anyUpdated)
    {
      _callService.HandleRemoteParticipantsUpdated(Id, added, removed);
    }
  }

  /// <summary>
  /// Both updaters receive the same removed list and each filters it for its own stream kind.
  /// Additions are not read from the event; each updater queries the call's current
  /// LocalVideoStreams instead.
  /// </summary>
  private async void AcsCall_LocalVideoStreamsUpdated(object? sender, LocalVideoStreamsUpdatedEventArgs e)
  {
    await UpdateLocalVideoStreamAsync(e.Removed);
    await UpdateLocalScreenShareVideoStreamAsync(e.Removed);
  }

  private async Task UpdateLocalVideoStreamAsync(IEnumerable<ILocalVideoStream> removed)
  {
    var anyUpdated = false;
    if (LocalVideoStream is not null)
    {
      // Any removed camera stream triggers teardown; the removed instance is not compared with the
      // tracked one.
      if (removed.Any(x => x.IsLocalVideoStream))
      {
        await LocalVideoStream.DisposeAsync().ConfigureAwait(false);
        LocalVideoStream.LocalVideoStreamInfoUpdated -= LocalVideoStream_LocalVideoStreamInfoUpdated;
        LocalVideoStream = null;
        anyUpdated = true;
        if (_acsLocalVideoStream is not null)
        {
          _acsLocalVideoStream.DefaultView.RendererUpdated -= LocalVideoStream_DefaultView_RendererUpdated;
          _acsLocalVideoStream = null;
        }
      }
    }

    // After any teardown, the call's first local camera stream is looked up and its renderer is
    // watched. The wrapper is created at once only if that stream is already rendering; otherwise
    // LocalVideoStream_DefaultView_RendererUpdated creates it later.
    if (LocalVideoStream is null && _acsCall is not null)
    {
      _acsLocalVideoStream = _acsCall.LocalVideoStreams.FirstOrDefault(x => x.IsLocalVideoStream);
      if (_acsLocalVideoStream is not null)
      {
        _acsLocalVideoStream.DefaultView.RendererUpdated += LocalVideoStream_DefaultView_RendererUpdated;
        if (_acsLocalVideoStream.DefaultView.IsRendering)
        {
          LocalVideoStream = new LocalVideoStream(_mapper, _acsLocalVideoStream);
          LocalVideoStream.LocalVideoStreamInfoUpdated += LocalVideoStream_LocalVideoStreamInfoUpdated;
          anyUpdated = true;
        }
      }
    }

    // One notification covers both teardown and rebuild in the same pass.
    if (anyUpdated)
    {
      _callService.UpdateLocalVideoStream(Id);
    }
  }

  /// <summary>
  /// Mirrors UpdateLocalVideoStreamAsync for the screen-share stream, which is chosen by
  /// MediaStreamType ScreenSharing. No info-updated handler is attached to this wrapper.
  /// </summary>
  private async Task UpdateLocalScreenShareVideoStreamAsync(IEnumerable<ILocalVideoStream> removed)
  {
    var anyUpdated = false;
    if (LocalScreenShareVideoStream is not null)
    {
      if (removed.Any(x => x.MediaStreamType == CommunicationsApi.ACS.RazorLib.MediaStreamType.ScreenSharing))
      {
        await LocalScreenShareVideoStream.DisposeAsync().ConfigureAwait(false);
        LocalScreenShareVideoStream = null;
        anyUpdated = true;
        if (_acsLocalScreenShareVideoStream is not null)
        {
          _acsLocalScreenShareVideoStream.DefaultView.RendererUpdated -= LocalScreenShareVideoStream_DefaultView_RendererUpdated;
          _acsLocalScreenShareVideoStream = null;
        }
      }
    }

    if (LocalScreenShareVideoStream is null && _acsCall is not null)
    {
      _acsLocalScreenShareVideoStream = _acsCall.LocalVideoStreams.FirstOrDefault(x => x.MediaStreamType == CommunicationsApi.ACS.RazorLib.MediaStreamType.ScreenSharing);
      if (_acsLocalScreenShareVideoStream is not null)
      {
        _acsLocalScreenShareVideoStream.DefaultView.RendererUpdated += LocalScreenShareVideoStream_DefaultView_RendererUpdated;
        if (_acsLocalScreenShareVideoStream.DefaultView.IsRendering)
        {
          LocalScreenShareVideoStream = new LocalVideoStream(_mapper, _acsLocalScreenShareVideoStream);
          anyUpdated = true;
        }
      }
    }

    if (anyUpdated)
    {
      _callService.UpdateLocalScreenShareVideoStream(Id);
    }
  }

  /// <summary>
  /// The existing wrapper is always discarded and then rebuilt only while rendering. With a wrapper
  /// present and IsRendering false, the wrapper is disposed, the property becomes null and the
  /// service is notified. With no wrapper and IsRendering true, a new one is created and the
  /// service is notified. With neither, nothing is sent.
  /// </summary>
  private async void LocalVideoStream_DefaultView_RendererUpdated(object? sender, VideoStreamRendererViewRendererUpdatedEventArgs e)
  {
    var anyUpdated = false;
    if (LocalVideoStream is not null)
    {
      await LocalVideoStream.DisposeAsync().ConfigureAwait(false);
      LocalVideoStream.LocalVideoStreamInfoUpdated -= LocalVideoStream_LocalVideoStreamInfoUpdated;
      LocalVideoStream = null;
      anyUpdated = true;
    }

    if (_acsLocalVideoStream is not null && e.IsRendering)
    {
      LocalVideoStream = new LocalVideoStream(_mapper, _acsLocalVideoStream);
      LocalVideoStream.LocalVideoStreamInfoUpdated += LocalVideoStream_LocalVideoStreamInfoUpdated;
      anyUpdated = true;
    }

    if (anyUpdated)
    {
      _callService.UpdateLocalVideoStream(Id);
    }
  }

  /// <summary>
  /// Same discard-and-rebuild cycle for the screen-share wrapper, notifying through
  /// UpdateLocalScreenShareVideoStream.
  /// </summary>
  private async void LocalScreenShareVideoStream_DefaultView_RendererUpdated(object? sender, VideoStreamRendererViewRendererUpdatedEventArgs e)
  {
    var anyUpdated = false;
    if (LocalScreenShareVideoStream is not null)
    {
      await LocalScreenShareVideoStream.DisposeAsync().ConfigureAwait(false);
      LocalScreenShareVideoStream = null;
      anyUpdated = true;
    }

    if (_acsLocalScreenShareVideoStream is not null && e.IsRendering)
    {
      LocalScreenShareVideoStream = new LocalVideoStream(_mapper, _acsLocalScreenShareVideoStream);
      anyUpdated = true;
    }

    if (anyUpdated)
    {
      _callService.UpdateLocalScreenShareVideoStream(Id);
    }
  }

  private void LocalVideoStream_LocalVideoStreamInfoUpdated(object? sender, EventArgs e) { _callService.UpdateLocalVideoStreamInfo(Id); }

  private void AcsCall_TotalParticipantCountChanged(object? sender, TotalParticipantCountChangedEventArgs e)
  {
    TotalParticipantCount = e.TotalParticipantCount;
    _callService.UpdateTotalParticipantCount(Id);
  }

  /// <summary>
  /// The diagnostic name and its value are passed through unchanged, alongside the call's Id.
  /// </summary>
  private void AcsCall_UserFacingDiagnosticsForMedia(object? sender, UserFacingDiagnosticsForMediaEventArgs e) { _callService.UserFacingDiagnosticsForMedia(Id, e.Diagnostic, e.Value); }

  private List<RemoteParticipantInfo> CreateRemoteParticipantInfosList()
  {
    // Entries follow the dictionary's enumeration order, and each holds the wrapper's current
    // Info.
    var remoteParticipantInfos = new List<RemoteParticipantInfo>();
    foreach (var remoteParticipant in _remoteParticipants.Values)
    {
      remoteParticipantInfos.Add(remoteParticipant.Info);
    }
    return remoteParticipantInfos;
  }
}
