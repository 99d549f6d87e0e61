using Azure.Communication.Chat;
using CommunityToolkit.Diagnostics;
using Selrodex.CommunicationsApi.ACS.RazorLib;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Services.Models.Camera;
using Selrodex.UnifiedClient.Services.Models.Meetings;
using Selrodex.UnifiedClient.Utility.Notification;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using CallState = Selrodex.UnifiedClient.Services.Models.Call.CallState;
using LocalRecordingParticipantInfo = Selrodex.UnifiedClient.Services.Models.Call.LocalRecordingParticipantInfo;
using MediaStreamType = Selrodex.UnifiedClient.Services.Models.Call.MediaStreamType;
using OutgoingVideoMediaStats = Selrodex.UnifiedClient.Services.Models.Call.OutgoingVideoMediaStats;
using ParticipantControlCapabilities = Selrodex.UnifiedClient.Services.Models.Call.ParticipantControlCapabilities;
using ParticipantControlEnabledState = Selrodex.UnifiedClient.Services.Models.Call.ParticipantControlEnabledState;
using SpotlightedParticipant = Selrodex.UnifiedClient.Services.Models.Call.SpotlightedParticipant;
using VideoSendConstraints = Selrodex.UnifiedClient.Services.Models.Call.VideoSendConstraints;

namespace Selrodex.UnifiedClient.Services;

/// <summary>
/// Provides methods for placing, joining and controlling calls.
/// </summary>

public interface ICallService : IServiceBase<CallNotificationCode>, INotifyPropertyChanged
{
    /// <summary>
    /// Cal info for the current call
    /// </summary>
    CallInfo ActiveCallInfo { get; }

    CallRecordingInfo CallRecordingInfo { get; }

    /// <summary>
    /// Communication state during calls
    /// </summary>
    CallState CallState { get; }

    List<ParticipantControlEnabledState> CameraEnabledStates { get; }

    ClosedCaptionsInfo ClosedCaptionsInfo { get; }

    CustomClosedCaptionsInfo CustomClosedCaptionsInfo { get; }

    string DisplayName { get; }

    List<string> DominantSpeakers { get; }

    /// <summary>
    /// State used for controlling a remote flashlight.
    /// </summary>
    List<ParticipantControlEnabledState> FlashlightEnabledStates { get; }

    /// <summary>
    /// Current user id
    /// </summary>
    string UserId { get; }

    /// <summary>
    /// Information for an incoming call.
    /// </summary>
    IncomingCallInfo IncomingCallInfo { get; }
    bool IsCallActive { get; }

    bool IsCallTranscriptionOn { get; }

    bool IsClosedCaptionsEnabled { get; }

    bool IsCustomClosedCaptionsFeatureEnabled { get; }

    /// <summary>
    /// If a call is a group call (as opposed to point to point)
    /// </summary>
    bool IsGroupCall { get; }

    /// <summary>
    /// if ProcessPushNotification is in progress
    /// </summary>
    bool IsProcessingPushNotification { get; }

    /// <summary>
    /// If a call is incoming (before it is accepted or rejected)
    /// </summary>
    bool IsIncomingActive { get; }

    bool IsLocalRecordingAvailable { get; }

    /// <summary>
    /// If the local microphone audio is in muted state.
    /// </summary>
    bool IsMuted { get; }

    bool IsScreenShareSupported { get; }

    /// <summary>
    /// If the local screenshare video is on (screen share).
    /// </summary>
    bool IsScreenSharingOn { get; }

    bool IsTeamsMeeting { get; }

    string SystemCallLanguage { get; }

    LocalCallRecordingInfo LocalCallRecordingInfo { get; }

    List<LocalRecordingParticipantInfo> LocalRecordingParticipants { get; }

    /// <summary>
    /// Video stream for the local camera.
    /// </summary>
    IVideoStream LocalVideoStream { get; }

    /// <summary>
    /// Data for the local video stream
    /// </summary>
    LocalVideoStreamInfo LocalVideoStreamInfo { get; }

    /// <summary>
    /// Video stream for the local screen share
    /// </summary>
    IVideoStream LocalScreenShareVideoStream { get; }

    List<ParticipantControlEnabledState> MicrophoneEnabledStates { get; }

    List<OutgoingVideoMediaStats> OutgoingVideoMediaStats { get; }

    List<ParticipantControlCapabilities> ParticipantControlCapabilities { get; }

    /// <summary>
    /// Comm state of the registration.
    /// </summary>
    RegistrationState RegistrationState { get; }

    /// <summary>
    /// Collection of remotes (by Id)
    /// </summary>
    List<RemoteParticipantInfo> RemoteParticipantInfos { get; }

    List<SpotlightedParticipant> SpotlightedParticipants { get; }

    /// <summary>
    /// Count of participant on the call.
    /// </summary>
    int TotalParticipantCount { get; }

    IDataChannel ActiveCallDataChannel { get; }

    bool IsParticipantsListFeatureEnabled { get; }

    /// <summary>
    /// Raised when there is new closed captions text to be displayed.
    /// </summary>
    event EventHandler<ClosedCaptionsReceivedEventArgs> ClosedCaptionsReceived;

    /// <summary>
    /// Registers the application for incoming VOIP calls using its DisplayName
    /// in the notifications
    /// </summary>
    /// <param name="displayName">The DisplayName of the application used in the notifications.</param>
    Task RegisterAsync(string displayName, string userId, string accessToken);

    /// <summary>
    /// Unregisters the application for incoming VOIP calls.
    /// </summary>
    Task UnregisterAsync();
    Task AcceptIncomingCallAsync(bool withVideo);
    Task RejectIncomingCallAsync();

    /// <summary>
    /// Start a call.
    /// </summary>
    /// <param name="calleeIds">List of callee IDs.</param>
    /// <param name="withVideo">Should video start.</param>
    Task StartCallAsync(List<string> calleeIds, bool withVideo, object context = null);

    /// <summary>
    /// Gets the server call id for the call
    /// </summary>
    /// <returns></returns>
    Task<string> GetServerCallIdAsync();

    /// <summary>
    /// Add participants to call.
    /// </summary>
    /// <param name="calleeIds">List of callee.</param>
    Task AddParticipantsAsync(List<string> calleeIds);

    /// <summary>
    /// When the current user hangs up.
    /// </summary>
    Task HangupCallAsync();

    /// <summary>
    /// Join a group call.
    /// </summary>
    /// <param name="groupId">Group Id to join.</param>
    /// <param name="groupTopic">The topic of the group.</param>
    /// <param name="withVideo">Should video start.</param>
    /// <param name="muted">Should mic start muted.</param>
    Task<bool> JoinGroupCallAsync(string groupId, string groupTopic, bool withVideo, bool muted, object context = null);

    /// <summary>
    /// Join a Teams meeting.
    /// </summary>
    /// <param name="teamsMeetingLink">Teams Meeting Link to join.</param>
    /// <param name="topic">The topic of the Teams Meeting.</param>
    /// <param name="withVideo">Should video start.</param>
    /// <param name="muted">Should mic start muted.</param>
    Task<bool> JoinTeamsMeetingAsync(string teamsMeetingLink, string topic, bool withVideo, bool muted, object context = null);

    /// <summary>
    /// Join a meeting.
    /// </summary>
    /// <param name="meeting">Meeting to join.</param>
    /// <param name="withVideo">Should video start.</param>
    /// <param name="muted">Should mic start muted.</param>
    Task<bool> JoinMeetingAsync(Meeting meeting, bool withVideo, bool muted, object context = null);

    /// <summary>
    /// Mute your microphone.
    /// </summary>
    Task MuteAsync();

    /// <summary>
    /// Unmute your microphone.
    /// </summary>
    Task UnmuteAsync();

    /// <summary>
    /// Mute all remote microphones.
    /// </summary>
    Task MuteAllRemoteParticipantsAsync();
    Task MuteRemoteParticipantAsync(string userId);
    Task UnmuteRemoteParticipantAsync(string userId);
    Task RejectMicrophoneControlRequestAsync();

    /// <summary>
    /// Start your video.
    /// </summary>
    Task StartLocalVideoStreamAsync();

    /// <summary>
    /// Stop your video.
    /// </summary>
    Task StopLocalVideoStreamAsync();

    /// <summary>
    /// Start the video of an image.
    /// </summary>
    /// <param name="imageId"></param>
    /// <param name="maxwidth"></param>
    /// <param name="maxheight"></param>
    /// <returns></returns>
    Task StartSpotlightImageVideoStreamAsync(string imageId, int maxwidth = 1280, int maxheight = 720);

    /// <summary>
    /// Stop the video of an image.
    /// </summary>
    /// <returns></returns>
    Task StopSpotlightImageVideoStreamAsync();

    /// <summary>
    /// Start local screen sharing.
    /// </summary>
    Task StartLocalScreenSharingAsync();

    /// <summary>
    /// Stop local screen sharing.
    /// </summary>
    Task StopLocalScreenSharingAsync();

    /// <summary>
    /// Spotlight yourself.
    /// </summary>
    Task StartLocalSpotlightAsync();

    /// <summary>
    /// Stop spotlighting yourself.
    /// </summary>
    Task StopLocalSpotlightAsync();

    /// <summary>
    /// Spotlight a remote participant
    /// </summary>
    /// <param name="userId">User Id to spotlight.</param>
    Task StartRemoteSpotlightAsync(string userId);

    /// <summary>
    /// Stop spotlighting a remote participant
    /// </summary>
    /// <param name="userId">User Id to stop spotlighting.</param>
    Task StopRemoteSpotlightAsync(string userId);

    /// <summary>
    /// Capture current frame of video.
    /// </summary>
    Task<JSImageReference> CaptureSnapshotAsync(string participantId, MediaStreamType streamType, bool isLocal);
    Task RegisterClosedCaptionsSubscriberAsync(string token);

    Task UnregisterClosedCaptionsSubscriberAsync(string token);

    /// <summary>
    /// Set the language that remote users hear translated.
    /// </summary>
    /// <param name="language">Language to set incoming audio to be translated to. </param>
    /// <param name="language">e.g. "en-us"</param>
    Task SetClosedCaptionsSpokenLanguageAsync(string language);

    /// <summary>
    /// Set the langauge displayed in closed captions
    /// </summary>
    /// <param name="language">Language to display as closed captions. </param>
    /// <param name="language">e.g. "en-us"</param>
    Task SetClosedCaptionsCaptionLanguageAsync(string language);

    /// <summary>
    /// Indicate that local user will use custom closed captions
    /// (instead of closed captions provided by the platform).
    /// </summary>
    /// <param name="localSpokenLanguage">Language used by local user.</param>
    Task EnableCustomClosedCaptionsAsync(string localSpokenLanguage);

    Task DisableCustomClosedCaptionsAsync();

    /// <summary>
    /// Pause the call recording.
    /// </summary>
    Task PauseRecordingAsync();

    Task ResumeRecordingAsync();
    Task StartRecordingAsync();
    Task StopRecordingAsync();
    Task StartLocalRecordingAsync();
    Task StopLocalRecordingAsync();
    Task RejectLocalRecordingRequestAsync();
    Task SendStartLocalRecordingRequestAsync(string participantId);
    Task SendStopLocalRecordingRequestAsync(string participantId);
    Task RejectCameraControlRequestAsync();
    Task EnableRemoteParticipantCameraAsync(string participantId);
    Task DisableRemoteParticipantCameraAsync(string participantId);

    Task RejectFlashlightControlRequestAsync();
    Task EnableRemoteParticipantFlashlightAsync(string participantId);

    Task DisableRemoteParticipantFlashlightAsync(string participantId);

    Task StartFlashlightAsync();

    Task StopFlashlightAsync();

    Task SetVideoConstraintsAsync(VideoSendConstraints videoSendConstraints);

    void SetContextForIncomingCall(object context = null);

    void RaiseOpenChatInCallFromNotification();

    Task RequestRemoteVideoStreamInitializationAsync(IEnumerable<string> ids);
}
