/*
 * Wraps an ACS call in the service-side Call. The constructor first runs the shared constructor it
 * chains to. It then wraps each ACS feature object, copies the call's current state into mapped
 * models, and builds a RemoteParticipant for each remote participant already present. Only after
 * that does it subscribe to the ACS change events. The spotlight handler rebuilds the spotlighted
 * list from the stored ACS call and passes the call's Id to CallService.
 */
using AutoMapper;
using Selrodex.CommunicationsApi.ACS.RazorLib;
using Selrodex.UnifiedClient.Services.Models.Call;

using ICall = Selrodex.CommunicationsApi.ACS.RazorLib.ICall;
using CallInformationScenario = Selrodex.UnifiedClient.Services.Models.Call.CallInformationScenario;
using CallState = Selrodex.UnifiedClient.Services.Models.Call.CallState;
using SpotlightedParticipant = Selrodex.UnifiedClient.Services.Models.Call.SpotlightedParticipant;

namespace Selrodex.UnifiedClient.Services.Call;

internal partial class Call
{
  public Call(CallService callService, IMapper mapper, bool isIncoming, string? callerId, ICall acsCall)
    : this(mapper, callService, acsCall)
  {
    _closedCaptions = new ClosedCaptions(mapper, this, acsCall.ClosedCaptions);
    _customClosedCaptions = new CustomClosedCaptions(this, acsCall.CustomClosedCaptions);
    _callRecording = new CallRecording(mapper, this, acsCall.CallRecording);
    _callTranscription = new CallTranscription(acsCall.CallTranscription);
    _localCallRecording = new LocalCallRecording(mapper, this, acsCall.LocalCallRecording);
    _remoteParticipantControl = new RemoteParticipantControl(mapper, this, acsCall.RemoteParticipantControl);

    // A null callerId becomes an empty string, so Info always holds a non-null caller id.
    Info = new CallInfo(acsCall.Id, null!, isIncoming, string.Empty, null, callerId ?? string.Empty);
    CallScenario = mapper.Map<CallInformationScenario>(acsCall.CallScenario);
    CallState = mapper.Map<CallState>(acsCall.State);
    DominantSpeakers = acsCall.DominantSpeakers;
    IsMuted = acsCall.IsMuted;
    IsScreenSharingOn = acsCall.IsScreenSharingOn;
    TotalParticipantCount = acsCall.TotalParticipantCount;
    _spotlightedParticipants = acsCall.SpotlightedParticipants.Select(x => new SpotlightedParticipant(x.Id, x.Order)).ToList();
    foreach (var acsRemoteParticipant in acsCall.RemoteParticipants.Values)
    {
      var remoteParticipant = new RemoteParticipant(mapper, this, acsRemoteParticipant);
      // Participants are keyed by Id; a repeated Id overwrites the earlier entry instead of
      // throwing.
      _remoteParticipants[remoteParticipant.Id] = remoteParticipant;
    }

    // Handlers are attached only after the initial copy, so each one starts from filled-in state.
    acsCall.CallScenarioChanged += AcsCall_CallScenarioChanged;
    acsCall.DominantSpeakersChanged += AcsCall_DominantSpeakersChanged;
    acsCall.StateChanged += AcsCall_CallStateChanged;
    acsCall.IsScreenSharingOnChanged += AcsCall_IsScreenSharingOnChanged;
    acsCall.RemoteParticipantsUpdated += AcsCall_RemoteParticipantsUpdated;
    acsCall.LocalVideoStreamsUpdated += AcsCall_LocalVideoStreamsUpdated;
    acsCall.MediaStatsReportSampleUpdated += AcsCall_MediaStatsReportSampleUpdated;
    acsCall.MutedChanged += AcsCall_MutedChanged;
    acsCall.MutedByOthers += AcsCall_MutedByOthers;
    acsCall.SpotlightChanged += AcsCall_SpotlightChanged;
    acsCall.TotalParticipantCountChanged += AcsCall_TotalParticipantCountChanged;
    acsCall.UserFacingDiagnosticsForMedia += AcsCall_UserFacingDiagnosticsForMedia;

    // Both updates start with empty lists and are not awaited, because a constructor cannot await.
    _ = UpdateLocalVideoStreamAsync([]);
    _ = UpdateLocalScreenShareVideoStreamAsync([]);
  }

  private void AcsCall_SpotlightChanged(object? sender, SpotlightChangedEventArgs e)
  {
    // The list is rebuilt from the ACS call's current spotlight list, not from the event
    // arguments, and replaced by a new list rather than changed in place.
    _spotlightedParticipants = _acsCall.SpotlightedParticipants.Select(x => new SpotlightedParticipant(x.Id, x.Order)).ToList();
    _callService.UpdateSpotlightedParticipants(Id);
  }

}
