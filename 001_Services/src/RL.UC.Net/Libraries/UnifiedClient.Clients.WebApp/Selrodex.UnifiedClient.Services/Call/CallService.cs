using Selrodex.CommunicationsApi.ACS.RazorLib;
using CommunityToolkit.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using System.Diagnostics.CodeAnalysis;
using Selrodex.UnifiedClient.Services.Call;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Services.Models.Meetings;
using Selrodex.UnifiedClient.Utility.Notification;
using Microsoft.JSInterop;
using AutoMapper;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Microsoft.Extensions.Logging;
using Selrodex.UnifiedClient.Services.Models.Camera;
using Selrodex.UnifiedClient.PlatformInterfaces.Models.PushNotification;
using System.Threading;
using Selrodex.UnifiedClient.Services.MediaRecorder;
using VideoDeviceInfo = Selrodex.CommunicationsApi.ACS.RazorLib.VideoDeviceInfo;
using VideoSendConstraints = Selrodex.CommunicationsApi.ACS.RazorLib.VideoSendConstraints;
using LocalRecordingRequest = Selrodex.UnifiedClient.Services.Models.Call.LocalRecordingRequest;
using MediaStreamType = Selrodex.UnifiedClient.Services.Models.Call.MediaStreamType;
using CallInformationScenario = Selrodex.UnifiedClient.Services.Models.Call.CallInformationScenario;
using CallState = Selrodex.UnifiedClient.Services.Models.Call.CallState;
using CameraFlash = Selrodex.UnifiedClient.Services.Models.Camera.CameraFlash;
using OutgoingVideoMediaStats = Selrodex.UnifiedClient.Services.Models.Call.OutgoingVideoMediaStats;
using ParticipantControlCapabilityType = Selrodex.CommunicationsApi.ACS.RazorLib.ParticipantControlCapabilityType;

namespace Selrodex.UnifiedClient.Services
{
    public partial class CallService :
        ServiceBase<CallNotificationCode>,
        ICallService,
        IRecipient<AcsTokenMessage>,
        IRecipient<LoginMessage>,
        IRecipient<RecordingBlobObjectStoreMessage>
    {
        private readonly IDeviceManagerService _deviceManagerService;
        private readonly IAzureCommunicationService _acsService;
        private readonly IScreenCaptureService _screenCaptureService;
        private readonly IJSRuntimeProvider _jsRuntimeProvider;
        private readonly IMapper _mapper;
        private readonly IAcsAccessTokenService _acsAccessTokenService;
        private readonly IAppConfigurationService _appConfigurationService;
        private readonly IMeetingService _meetingService;
        private readonly IAuthService _authService;
        private readonly ISpotlightImageService _spotlightImageService;
        private readonly IRecordingBlobManagementService _recordingBlobManagementService;

        private readonly ILogger _logger;
        private readonly HttpClient _callRecordingHttpClient;
        private readonly HttpClient _captionIngestHttpClient;
        private readonly HttpClient _captionTranslationHttpClient;
        private readonly HttpClient _customClosedCaptionsHttpClient;
        private readonly HttpClient _timestampHttpClient;

        private readonly CallSharedMapContainerService _callSharedMapContainerService;
        private readonly IImageCacheService _imageCacheService;
        private readonly IObjectUrlCacheService _objectUrlCacheService;
        private readonly ISettingsProvider _settingsProvider;

        /// <summary>
        /// Created by InitializeClientAsync and shut down and nulled by CleanupClientAsync.
        /// InitializeActiveCall and InitializeIncomingCall do nothing while the client is null.
        /// </summary>
        private ICallClient? _acsCallClient;
        private ICallAgent? _acsCallAgent;
        /// <summary>
        /// At most one ringing call is tracked. Calls that arrive while one is ringing or a call is
        /// active raise MissedCall instead.
        /// </summary>
        private IncomingCall? _incomingCall;
        private Call.Call? _activeCall;
        /// <summary>
        /// Used only on native Android. Screen-capture frames are drawn onto this raw stream, which
        /// is shared as the screen.
        /// </summary>
        private IRawMediaStream? _customScreenShareMediaStream;
        private PlatformType _platformType = PlatformType.Unknown;
        private bool _isAndroidNative;
        /// <summary>
        /// Comes from the logged-in user. It is passed to CreateCallAgentAsync and pushed to an
        /// existing agent on each LoginMessage.
        /// </summary>
        private string _tenantId = string.Empty;
        /// <summary>
        /// Fetched once per call on the first Connected state and disconnected in
        /// CleanupActiveCallAsync. While it is non-null, later Connected updates do not fetch it
        /// again.
        /// </summary>
        private CallSharedMapContainer? _callSharedMapContainer;
        /// <summary>
        /// A push answer that arrived before the SDK reported the incoming call.
        /// InitializeIncomingCall consumes it when the call ids match and clears it either way.
        /// </summary>
        private CallPushNotificationContext? _pendingPushContext;
        /// <summary>
        /// Serialises EnableCallTranscriptionAsync and DisableCallTranscriptionAsync so their check
        /// of IsCallTranscriptionOn and the SDK call that follows cannot interleave.
        /// </summary>
        private SemaphoreSlim _transcriptionLock = new(1, 1);
        /// <summary>
        /// One-shot 10 second fallback that supplies SystemCallLanguage from local settings if the
        /// shared call map never provides it.
        /// </summary>
        private System.Threading.Timer? _callSettingsReadyTimer;
        /// <summary>
        /// Raw stream that replaces the camera while this user's image is spotlighted. The timer
        /// repaints it once a second with the image named by the id field, and an empty id pauses
        /// repainting.
        /// </summary>
        private IRawMediaStream? _spotlightImageRawMediaStream;
        private string _spotlightImageRawMediaStreamImageId = string.Empty;
        private System.Threading.Timer? _spotlightImageRawMediaTimer;
        /// <summary>
        /// Delays the cameraStartFailed notice by one second so that a quick recovery report can
        /// cancel it.
        /// </summary>
        private System.Threading.Timer? _cameraStartFailedTimer;
        /// <summary>
        /// Records that the camera was streaming when the spotlight image took over, so that
        /// stopping the image restarts the camera.
        /// </summary>
        private bool _localVideoStoppedBySpotlightedImageStream;
        /// <summary>
        /// Last reported aggregate state, so LocalRecordingStarted and LocalRecordingStopped are
        /// raised only on transitions.
        /// </summary>
        private bool _isAnyLocalRecordingActive;
        /// <summary>
        /// Ensures the "retrying" container error is raised once, and that the "restored" notice is
        /// shown only after it.
        /// </summary>
        private bool _callContainerRetryNotificationSent;
        /// <summary>
        /// True only after this service started the camera itself. Hang up, stopping video and
        /// container disconnects clear it, which mutes cameraStartFailed diagnostics.
        /// </summary>
        private bool _cameraStarted;

        /// <summary>
        /// Stores its dependencies but builds its own CallSharedMapContainerService from the Fluid
        /// and map providers. It takes named HttpClients for recording, captions, translation,
        /// token and timestamp calls, then registers its messenger handlers.
        /// </summary>
        public CallService(
            IBaseServices baseServices,
            IDeviceManagerService deviceManagerService,
            IAzureCommunicationService acsService,
            IScreenCaptureService screenCaptureService,
            IJSRuntimeProvider jsRuntimeProvider,
            IMapper mapper,
            IAcsAccessTokenService acsAccessTokenService,
            IAppConfigurationService appConfigurationService,
            IMeetingService meetingService,
            IHttpClientFactory httpClientFactory,
            IFluidServiceProvider fluidServiceProvider,
            ICallContainerMapsProvider callContainerMapsProvider,
            IImageCacheService imageCacheService,
            IObjectUrlCacheService objectUrlCacheService,
            ISettingsProvider settingsProvider,
            IAuthService authService,
            ISpotlightImageService spotlightImageService,
            IRecordingBlobManagementService recordingBlobManagementService,
            ILogger<CallService> logger,
            ILoggerFactory loggerFactory)
            : base(baseServices)
        {
            _deviceManagerService = deviceManagerService;
            _acsService = acsService;
            _screenCaptureService = screenCaptureService;
            _jsRuntimeProvider = jsRuntimeProvider;
            _mapper = mapper;
            _acsAccessTokenService = acsAccessTokenService;
            _appConfigurationService = appConfigurationService;
            _meetingService = meetingService;
            _settingsProvider = settingsProvider;
            _callSharedMapContainerService = new CallSharedMapContainerService(baseServices, fluidServiceProvider, callContainerMapsProvider, loggerFactory);
            _imageCacheService = imageCacheService;
            _objectUrlCacheService = objectUrlCacheService;
            _authService = authService;
            _spotlightImageService = spotlightImageService;
            _recordingBlobManagementService = recordingBlobManagementService;
            _logger = logger;

            // On native Android, screen sharing begins and ends when the capture service's
            // IsStarted flips, not when StartLocalScreenSharingAsync returns.
            _screenCaptureService.RegisterPropertyChangedCallback(s => s.IsStarted, HandleScreenCaptureIsStartedChanged);

            _callRecordingHttpClient = httpClientFactory.CreateClient("CALL_RECORDING_API");
            _captionIngestHttpClient = httpClientFactory.CreateClient("CAPTION_INGEST_API");
            _captionTranslationHttpClient = httpClientFactory.CreateClient("CAPTION_TRANSLATION_API");
            // The custom closed captions client is the AUTH_TOKEN_API client.
            // InitializeClientAsync uses it to fetch speech tokens.
            _customClosedCaptionsHttpClient = httpClientFactory.CreateClient("AUTH_TOKEN_API");
            _timestampHttpClient = httpClientFactory.CreateClient("TIMESTAMP_API");

            // InitializeAsync runs synchronously, so the IRecipient handlers and device
            // notifications are registered before the constructor returns and Initialization is
            // already complete.
            Initialization = InitializeAsync();
            MessengerService.Register<AppConfigurationMessage>(this, HandleAppConfigMessage);
            MessengerService.Register<PushNotificationCallMessage>(this, HandlePushNotificationCallMessage);
            MessengerService.Register<PushNotificationMeetingMessage>(this, HandlePushNotificationMeetingMessage);
            MessengerService.Register<SpotlightImageMessage>(this, HandleSpotlightImageMessage);
            MessengerService.Register<CallContainerMessage>(this, HandleCallContainerMessage);
        }

        /// <summary>
        /// Valid only from Unregistered; any other state throws. It sets the name and user id,
        /// moves to Registering, initialises the JS SDK once, then creates the client and agent.
        /// Success sets Registered. Failure, or a JS exception, resets to Unregistered with an
        /// empty name and id. The finally block shuts down whatever was partly created whenever the
        /// end state is not Registered. For example, if the client is created but
        /// CreateCallAgentAsync returns null, the method ends Unregistered and the client is shut
        /// down.
        /// </summary>
        public async Task RegisterAsync(string displayName, string userId, string accessToken)
        {
            Guard.IsNotWhiteSpace(displayName, nameof(displayName));
            Guard.IsNotWhiteSpace(userId, nameof(userId));
            Guard.IsNotWhiteSpace(accessToken, nameof(accessToken));

            if (RegistrationState != RegistrationState.Unregistered)
            {
                throw new InvalidOperationException($"{nameof(CallService)} must be unregistered to register.");
            }

            DisplayName = displayName;
            UserId = userId;
            RegistrationState = RegistrationState.Registering;

            try
            {
                // The underlying JS SDK is initialised only once per app, so later
                // re-registrations reuse it.
                if (!_acsService.Initialized)
                {
                    await _acsService.InitializeAsync(_jsRuntimeProvider.JSRuntime, acsSdkLogLevel: AcsSdkLogLevel.Warning);
                }

                if (await InitializeClientAsync(displayName, accessToken, true))
                {
                    RegistrationState = RegistrationState.Registered;

                    // ReadyForUse is announced only on browser, iOS and Android builds.
                    if (OperatingSystem.IsBrowser() || OperatingSystem.IsIOS() || OperatingSystem.IsAndroid())
                    {
                        MessengerService.Send(new CallServiceMessage(CallServiceMessageType.ReadyForUse));
                    }
                }
                else
                {
                    RegistrationState = RegistrationState.Unregistered;
                    DisplayName = string.Empty;
                    UserId = string.Empty;
                }
            }
            catch (JSException ex)
            {
                _logger.LogError("CallService::RegisterAsync: A JS Exception occurred: {message}", ex);

                RegistrationState = RegistrationState.Unregistered;
                DisplayName = string.Empty;
                UserId = string.Empty;
                throw;
            }
            finally
            {
                // Also runs when the JS exception is rethrown, so a failed registration never
                // leaves a live client or agent behind.
                if (RegistrationState != RegistrationState.Registered)
                {
                    await CleanupClientAsync();
                }
            }
        }

        /// <summary>
        /// Accepted from Registering or Registered. The agent and client are shut down first, then
        /// the active and incoming calls are cleaned up, so both call cleanups run with no agent
        /// present.
        /// </summary>
        public async Task UnregisterAsync()
        {
            if (RegistrationState == RegistrationState.Unregistered || RegistrationState == RegistrationState.Unregistering)
            {
                throw new InvalidOperationException($"{nameof(CallService)} must be registered or registering to unregister.");
            }

            RegistrationState = RegistrationState.Unregistering;
            await CleanupClientAsync();
            await CleanupActiveCallAsync();
            await CleanupIncomingCallAsync();

            DisplayName = string.Empty;
            UserId = string.Empty;

            RegistrationState = RegistrationState.Unregistered;
        }

        /// <summary>
        /// Requires Registered, Disconnected, an agent and a ringing call. The selected camera is
        /// used only when withVideo is true. If the accepted call has a group id that resolves to a
        /// meeting, the meeting overload is used; otherwise the topic is empty. Either way the
        /// context stored on IncomingCallInfo carries over to ActiveCallInfo. The finally block
        /// always clears the ringing call, whether it was accepted, returned null or failed.
        /// </summary>
        public async Task AcceptIncomingCallAsync(bool withVideo)
        {
            if (RegistrationState != RegistrationState.Registered || CallState != CallState.Disconnected || _acsCallAgent == null || _incomingCall == null)
            {
                throw new InvalidOperationException($"{nameof(CallService)} is not in the correct state to accept incoming call.");
            }

            try
            {
                var acsVideoDeviceInfo = await GetSelectedCameraAsync(withVideo);
                var acsCall = await _incomingCall.AcceptAsync(acsVideoDeviceInfo);

                if (acsCall != null)
                {
                    var meeting = !string.IsNullOrEmpty(acsCall.GroupId) ?  await _meetingService.GetMeetingAsync(acsCall.GroupId) : null;
                    if (meeting != null)
                    {
                        InitializeActiveCall(acsCall, true, _incomingCall.Info.CallerId, meeting, IncomingCallInfo.Context);
                    }
                    else
                    {
                        InitializeActiveCall(acsCall, true, _incomingCall.Info.CallerId, (string?)null, IncomingCallInfo.Context);
                    }
                }
            }
            catch (JSException)
            {
                // A JS failure clears any half-initialised active call before the exception
                // propagates.
                await CleanupActiveCallAsync();
                throw;
            }
            finally
            {
                await CleanupIncomingCallAsync();
            }
        }

        /// <summary>
        /// Same state preconditions as accepting. The ringing call is cleared in the finally block
        /// even if the reject throws.
        /// </summary>
        public async Task RejectIncomingCallAsync()
        {
            if (RegistrationState != RegistrationState.Registered || CallState != CallState.Disconnected || _acsCallAgent == null || _incomingCall == null)
            {
                throw new InvalidOperationException($"{nameof(CallService)} is not in the correct state to reject incoming call.");
            }

            try
            {
                await _incomingCall.RejectAsync();
            }
            catch (JSException)
            {
                throw;
            }
            finally
            {
                await CleanupIncomingCallAsync();
            }
        }

        /// <summary>
        /// Every callee id must be non-blank and there must be no current call. Ids go through
        /// CommunicationIdentifier.Parse, so a malformed id fails there. The call starts unmuted. A
        /// null result from the SDK leaves the service without an active call, and only JS
        /// exceptions trigger cleanup.
        /// </summary>
        public async Task StartCallAsync(List<string> calleeIds, bool withVideo, object? context = null)
        {
            Guard.IsNotNull(calleeIds, nameof(calleeIds));
            Guard.IsGreaterThan(calleeIds.Count, 0, "calleeIds.Count");
            foreach (var calleeId in calleeIds)
            {
                Guard.IsNotNull(calleeId, nameof(calleeId));
                Guard.IsNotNullOrWhiteSpace(calleeId, nameof(calleeId));
            }

            if (RegistrationState != RegistrationState.Registered || CallState != CallState.Disconnected || _acsCallAgent == null || _activeCall != null)
            {
                throw new InvalidOperationException($"{nameof(CallService)} is not in the correct state to start a call.");
            }

            try
            {
                var acsVideoDeviceInfo = await GetSelectedCameraAsync(withVideo);

                // On native Android, device permissions are requested before the SDK call that
                // needs the devices.
                if (_isAndroidNative)
                {
                    await _deviceManagerService.AskDevicePermissionsAsync(true, true);
                }

                var acsCall = await _acsCallAgent.StartCallAsync(calleeIds.Select(x => CommunicationIdentifier.Parse(x)).ToArray(), acsVideoDeviceInfo, false);

                if (acsCall != null)
                {
                    InitializeActiveCall(acsCall, false, string.Empty, context: context);
                }
            }
            catch (JSException)
            {
                await CleanupActiveCallAsync();
                throw;
            }
        }

        /// <summary>
        /// Returns an empty string unless the call is Connected. UpdateCallStateAsync treats an
        /// empty id as "no shared map yet".
        /// </summary>
        public async Task<string> GetServerCallIdAsync()
        {
            return (CallState == CallState.Connected && _activeCall != null) ? await _activeCall.GetServerCallIdAsync() : string.Empty;
        }

        /// <summary>
        /// Requires a call in any state other than Disconnected. Participants are added
        /// concurrently and awaited together. Argument exceptions from the adds are logged and
        /// swallowed, while JS exceptions propagate.
        /// </summary>
        public async Task AddParticipantsAsync(List<string> calleeIds)
        {
            Guard.IsNotNull(calleeIds, nameof(calleeIds));
            Guard.IsGreaterThan(calleeIds.Count, 0, "calleeIds.Count");
            foreach (var calleeId in calleeIds)
            {
                Guard.IsNotNull(calleeId, nameof(calleeId));
                Guard.IsNotNullOrWhiteSpace(calleeId, nameof(calleeId));
            }

            if (RegistrationState != RegistrationState.Registered || CallState == CallState.Disconnected || _acsCallAgent == null || _activeCall == null)
            {
                throw new InvalidOperationException($"{nameof(CallService)} is not in the correct state to add participant to call.");
            }

            try
            {
                var tasks = new List<Task>();
                foreach (var calleeId in calleeIds)
                {
                    tasks.Add(_activeCall.AddParticipantAsync(calleeId));
                }
                await Task.WhenAll(tasks);
            }
            catch (JSException)
            {
                throw;
            }
            catch (Exception e) when (e is ArgumentNullException or ArgumentException)
            {
                _logger.LogError(e, "{Class}.{Method}() Exception: {Message}", nameof(CallService), nameof(AddParticipantsAsync), e.Message);
            }
        }

        /// <summary>
        /// _cameraStarted is cleared before hanging up so late camera diagnostics are ignored.
        /// Cleanup runs only if HangUpAsync did not throw; otherwise the state stays as it was for
        /// the caller to handle.
        /// </summary>
        public async Task HangupCallAsync()
        {
            if (RegistrationState != RegistrationState.Registered || CallState == CallState.Disconnected || _acsCallAgent == null || _activeCall == null)
            {
                throw new InvalidOperationException($"{nameof(CallService)} is not in the correct state to hang up call.");
            }

            try
            {
                _cameraStarted = false;
                await _activeCall.HangUpAsync();
            }
            catch (JSException)
            {
                throw;
            }
            await CleanupActiveCallAsync();
        }

        /// <summary>
        /// Unlike StartCallAsync, JS failures are logged and reported as false rather than thrown.
        /// Wrong state and a blank group id still throw. The result is true only when the SDK
        /// returned a call and it was wrapped.
        /// </summary>
        public async Task<bool> JoinGroupCallAsync(string groupId, string? groupTopic, bool withVideo, bool muted, object? context = null)
        {
            var isInitializationCompleted = false;
            Guard.IsNotNullOrWhiteSpace(groupId, nameof(groupId));
            if (RegistrationState != RegistrationState.Registered || CallState != CallState.Disconnected || _acsCallAgent == null || _activeCall != null)
            {
                throw new InvalidOperationException();
            }

            try
            {
                var acsVideoDeviceInfo = await GetSelectedCameraAsync(withVideo);

                if (_isAndroidNative)
                {
                    await _deviceManagerService.AskDevicePermissionsAsync(true, true);
                }

                var acsCall = await _acsCallAgent.JoinGroupCallAsync(groupId, acsVideoDeviceInfo, muted);

                if (acsCall != null)
                {
                    InitializeActiveCall(acsCall, false, string.Empty, groupTopic, context);
                    isInitializationCompleted = true;
                }
            }
            catch (JSException ex)
            {
                await CleanupActiveCallAsync();
                _logger.LogError(ex, "{Class}.{Method}() Exception: {Message}", nameof(CallService), nameof(JoinGroupCallAsync), ex.Message);
            }
            return isInitializationCompleted;
        }

        /// <summary>
        /// Joins the meeting as a group call keyed by meeting.Id. The meeting overload of
        /// InitializeActiveCall stores the meeting and its topic, and UpdateCallStateAsync later
        /// takes the meeting's default spoken language from there.
        /// </summary>
        public async Task<bool> JoinMeetingAsync(Meeting meeting, bool withVideo, bool muted, object? context = null)
        {
            var isInitializationCompleted = false;
            Guard.IsNotNullOrWhiteSpace(meeting.Id, "meeting.Id");
            if (RegistrationState != RegistrationState.Registered || CallState != CallState.Disconnected || _acsCallAgent == null || _activeCall != null)
            {
                throw new InvalidOperationException();
            }

            try
            {
                var acsVideoDeviceInfo = await GetSelectedCameraAsync(withVideo);

                if (_isAndroidNative)
                {
                    await _deviceManagerService.AskDevicePermissionsAsync(true, true);
                }

                var acsCall = await _acsCallAgent.JoinGroupCallAsync(meeting.Id, acsVideoDeviceInfo, muted);

                if (acsCall != null)
                {
                    InitializeActiveCall(acsCall, false, string.Empty, meeting, context);
                    isInitializationCompleted = true;
                }
            }
            catch (JSException ex)
            {
                await CleanupActiveCallAsync();
                _logger.LogError(ex, "{Class}.{Method}() Exception: {Message}", nameof(CallService), nameof(JoinMeetingAsync), ex.Message);
            }
            return isInitializationCompleted;
        }

        /// <summary>
        /// IsTeamsMeeting is set before the call is wrapped. EnableCallTranscriptionAsync reads it
        /// and skips transcription for Teams meetings; cleanup resets it.
        /// </summary>
        public async Task<bool> JoinTeamsMeetingAsync(string teamsMeetingLink, string? topic, bool withVideo, bool muted, object? context = null)
        {
            var isInitializationCompleted = false;
            Guard.IsNotNullOrWhiteSpace(teamsMeetingLink, nameof(teamsMeetingLink));
            if (RegistrationState != RegistrationState.Registered || CallState != CallState.Disconnected || _acsCallAgent == null || _activeCall != null)
            {
                throw new InvalidOperationException();
            }

            try
            {
                var acsVideoDeviceInfo = await GetSelectedCameraAsync(withVideo);

                if (_isAndroidNative)
                {
                    await _deviceManagerService.AskDevicePermissionsAsync(true, true);
                }

                var acsCall = await _acsCallAgent.JoinTeamsMeetingAsync(teamsMeetingLink, acsVideoDeviceInfo, muted);

                if (acsCall != null)
                {
                    IsTeamsMeeting = true;

                    InitializeActiveCall(acsCall, false, string.Empty, topic, context);
                    isInitializationCompleted = true;
                }
            }
            catch (JSException ex)
            {
                await CleanupActiveCallAsync();
                _logger.LogError(ex, "{Class}.{Method}() Exception: {Message}", nameof(CallService), nameof(JoinTeamsMeetingAsync), ex.Message);
            }
            return isInitializationCompleted;
        }

        /// <summary>
        /// This and the similar pass-through commands below do nothing when there is no active
        /// call. IsMuted is not changed here; UpdateMuteState refreshes it from the call.
        /// </summary>
        public async Task MuteAsync()
        {
            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.MuteAsync();
            }
        }

        public async Task UnmuteAsync()
        {
            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.UnmuteAsync();
            }
        }

        public async Task MuteAllRemoteParticipantsAsync()
        {
            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.MuteAllRemoteParticipantsAsync();
            }
        }

        public async Task MuteRemoteParticipantAsync(string userId)
        {
            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.MuteRemoteParticipantAsync(userId);
            }
        }

        /// <summary>
        /// Clearing _cameraStarted stops later cameraStartFailed reports from raising notices.
        /// </summary>
        public async Task StopLocalVideoStreamAsync()
        {
            if (IsCallActive && _activeCall != null)
            {
                _logger.LogInformation("CallService.StopLocalVideoStreamAsync");
                _cameraStarted = false;
                await _activeCall.StopLocalVideoStreamAsync();
            }
        }

        /// <summary>
        /// If this user has a spotlighted image, the image stream is stopped and the spotlight
        /// ended first. If the camera had been on before the image took over,
        /// StopSpotlightImageVideoStreamAsync restarts it itself. manuallyStartCameraVideo is then
        /// false, GetSelectedCameraAsync returns null and this call starts nothing more. If the
        /// camera had been off, the flag is false, so the camera is started here. With no selected
        /// camera, nothing starts and _cameraStarted is left alone.
        /// </summary>
        public async Task StartLocalVideoStreamAsync()
        {
            if (IsCallActive && _activeCall != null)
            {
                bool manuallyStartCameraVideo = true;
                if (IsSpotlightImageInCallRecordingEnabled)
                {
                    var si = _spotlightImageService.GetSpotlightedImageForUser(UserId);
                    if (si != null)
                    {
                        manuallyStartCameraVideo = !_localVideoStoppedBySpotlightedImageStream;
                        await StopSpotlightImageVideoStreamAsync();
                        await _spotlightImageService.StopImageSpotlightAsync(si.SpotlightId, false);
                    }
                }
                var acsVideoDeviceInfo = await GetSelectedCameraAsync(manuallyStartCameraVideo);

                if (acsVideoDeviceInfo.HasValue)
                {
                    _logger.LogInformation("CallService.StartLocalVideoStreamAsync - device={camera}", acsVideoDeviceInfo.Value);
                    _cameraStarted = true;
                    await _activeCall.StartLocalVideoStreamAsync(acsVideoDeviceInfo.Value);
                }
            }
        }

        /// <summary>
        /// Works only with the feature flag and an active call. The image id is stored on every
        /// call, but the raw stream and timer are created only once. Later calls just switch
        /// images, and the timer picks up the new id on its next tick. The camera stream, if any,
        /// is stopped and flagged before the raw stream is sent in its place.
        /// </summary>
        public async Task StartSpotlightImageVideoStreamAsync(string imageId, int maxwidth = 1280, int maxheight = 720)
        {
            if (IsSpotlightImageInCallRecordingEnabled && IsCallActive && _activeCall != null)
            {
                _spotlightImageRawMediaStreamImageId = imageId;

                if (_spotlightImageRawMediaStream == null)
                {
                    _spotlightImageRawMediaStream = _acsService.CreateRawMediaStream();

                    if (_spotlightImageRawMediaStream != null)
                    {
                        await _spotlightImageRawMediaStream.InitializeAsync(maxwidth, maxheight);
                        // Fires immediately (due time 0) and then every 1000 ms on a thread-pool
                        // thread. Each tick redraws the current image at maxwidth by maxheight and
                        // skips drawing while the id is empty.
                        _spotlightImageRawMediaTimer = new System.Threading.Timer(async parm =>
                        {
                            var spotlightImageRawMediaStream = parm as IRawMediaStream;
                            if (spotlightImageRawMediaStream != null && !string.IsNullOrEmpty(_spotlightImageRawMediaStreamImageId))
                            {
                                await spotlightImageRawMediaStream.PutImageOnCanvasAsync(_spotlightImageRawMediaStreamImageId, maxwidth, maxheight);
                            }
                        }, _spotlightImageRawMediaStream, 0, 1000);
                    }

                    // The flag must be set before StopLocalVideoStreamAsync so that
                    // StopSpotlightImageVideoStreamAsync later knows to restart the camera.
                    if (_activeCall.LocalVideoStream != null)
                    {
                        _localVideoStoppedBySpotlightedImageStream = true;
                        await StopLocalVideoStreamAsync();
                    }

                    if (_spotlightImageRawMediaStream != null)
                    {
                        _logger.LogInformation("CallService.StartSpotlightImageVideoStreamAsync - device={camera}", "SpotlightImageRawStream");
                        await _activeCall.StartLocalVideoStreamAsync(_spotlightImageRawMediaStream);
                    }
                }
            }
        }

        /// <summary>
        /// Stops the outgoing raw stream, then tears down the timer and stream. The camera is
        /// restarted only if the spotlight image had displaced it, and the flag is cleared first so
        /// that StartLocalVideoStreamAsync does not treat the camera as displaced again.
        /// </summary>
        public async Task StopSpotlightImageVideoStreamAsync()
        {
            if (IsSpotlightImageInCallRecordingEnabled && IsCallActive && _activeCall != null && _spotlightImageRawMediaStream != null)
            {
                _logger.LogInformation("CallService.StopSpotlightImageVideoStreamAsync");
                await _activeCall.StopLocalVideoStreamAsync();
                await CleanupSpotlightImageVideoStreamAsync();

                if (_localVideoStoppedBySpotlightedImageStream)
                {
                    _localVideoStoppedBySpotlightedImageStream = false;
                    await StartLocalVideoStreamAsync();
                }
            }
        }

        /// <summary>
        /// Returns null when video is not wanted or no camera is selected. Otherwise it maps the
        /// app's camera model to the ACS SDK type.
        /// </summary>
        [return: NotNullIfNotNull("withVideo")]
        private async Task<VideoDeviceInfo?> GetSelectedCameraAsync(bool withVideo)
        {
            VideoDeviceInfo? acsVideoDeviceInfo = null;

            if (withVideo)
            {
                var selectedCamera = await _deviceManagerService.GetSelectedCameraAsync();
                if (selectedCamera.HasValue)
                {
                    acsVideoDeviceInfo = _mapper.Map<Models.Call.VideoDeviceInfo, VideoDeviceInfo>(selectedCamera.Value);
                }
            }

            return acsVideoDeviceInfo;
        }

        /// <summary>
        /// The image id is cleared first so that a tick already running has nothing to draw. The
        /// timer is then stopped with Change(-1, -1) and disposed before the stream is closed, so
        /// no new tick touches a closed stream.
        /// </summary>
        private async Task CleanupSpotlightImageVideoStreamAsync()
        {
            _spotlightImageRawMediaStreamImageId = string.Empty;
            if (_spotlightImageRawMediaStream != null)
            {
                if (_spotlightImageRawMediaTimer != null)
                {
                    _spotlightImageRawMediaTimer.Change(-1, -1);
                    _spotlightImageRawMediaTimer.Dispose();
                    _spotlightImageRawMediaTimer = null;
                }
                await _spotlightImageRawMediaStream.CloseAsync();
                _spotlightImageRawMediaStream = null;
            }
        }

        /// <summary>
        /// Receives frames from the Android capture service and paints them onto the raw
        /// screen-share stream. Frames are dropped when no stream exists.
        /// </summary>
        private async void OnScreenCaptureImageAvailable(PlatformInterfaces.Models.ScreenCapture.ScreenCaptureImage screenCaptureImage)
        {
            if (_customScreenShareMediaStream != null)
            {
                await _customScreenShareMediaStream.PutImageDataOnCanvasAsync(screenCaptureImage.ImageData, screenCaptureImage.Width, screenCaptureImage.Height);
            }
        }

        /// <summary>
        /// Native Android only starts the capture service here. The share itself starts in
        /// HandleScreenCaptureIsStartedChanged once capture reports it has started. Other platforms
        /// share directly through the SDK.
        /// </summary>
        public async Task StartLocalScreenSharingAsync()
        {
            _logger.LogInformation($"CallService.StartLocalScreenSharingAsync - isAndroidNative={_isAndroidNative}");

            if (_isAndroidNative)
            {
                _screenCaptureService.Start(OnScreenCaptureImageAvailable);
            }
            else
            {
                await StartLocalScreenSharingInternalAsync();
            }
        }

        /// <summary>
        /// Stops capture on Android, stops SDK sharing if a call is active, then closes and forgets
        /// any raw stream. Each step is independent, so this also tidies up when no call is active.
        /// </summary>
        public async Task StopLocalScreenSharingAsync()
        {
            _logger.LogInformation($"CallService.StopLocalScreenSharingAsync - isAndroidNative={_isAndroidNative}");

            if (_isAndroidNative)
            {
                _screenCaptureService.Stop();
            }

            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.StopLocalScreenSharingAsync();
            }

            if (_customScreenShareMediaStream != null)
            {
                await _customScreenShareMediaStream.CloseAsync();
                _customScreenShareMediaStream = null;
            }
        }

        public async Task StartLocalSpotlightAsync()
        {
            if (IsCallActive && _activeCall != null)
            {
                _logger.LogInformation("CallService.StartLocalSpotlightAsync");
                await _activeCall.StartSpotlightAsync();
            }
        }

        /// <summary>
        /// After stopping, SpotlightStopped is broadcast with this user's id. The remote variant
        /// below broadcasts the given participant's id.
        /// </summary>
        public async Task StopLocalSpotlightAsync()
        {
            if (IsCallActive && _activeCall != null)
            {
                _logger.LogInformation("CallService.StopLocalSpotlightAsync");
                await _activeCall.StopSpotlightAsync();

                MessengerService.Send(new CallServiceIdentifierMessage(CallServiceMessageType.SpotlightStopped, UserId));
            }
        }

        public async Task StartRemoteSpotlightAsync(string userId)
        {
            if (IsCallActive && _activeCall != null)
            {
                _logger.LogInformation("CallService.StartRemoteSpotlightAsync");
                await _activeCall.StartRemoteSpotlightAsync(userId);
            }
        }

        public async Task StopRemoteSpotlightAsync(string userId)
        {
            if (IsCallActive && _activeCall != null)
            {
                _logger.LogInformation("CallService.StopRemoteSpotlightAsync");
                await _activeCall.StopRemoteSpotlightAsync(userId);

                MessengerService.Send(new CallServiceIdentifierMessage(CallServiceMessageType.SpotlightStopped, userId));
            }
        }

        /// <summary>
        /// Needs the JS image cache. The flash mode comes from settings and defaults to Auto. The
        /// object URL returned by the call is turned into a cached image reference. Returns null
        /// when there is no call or no cache.
        /// </summary>
        public async Task<JSImageReference?> CaptureSnapshotAsync(string participantId, MediaStreamType streamType, bool isLocal)
        {
            if (IsCallActive && _activeCall != null && _imageCacheService.JSImageCache != null)
            {
                var flash = _appConfigurationService.EffectiveSettings?.AllowFlashWhenTakingImages?.EffectiveValue ?? CameraFlash.Auto;
                var objectUrl = await _activeCall.CaptureSnapshotAsync(participantId, streamType, isLocal, flash, _imageCacheService.JSImageCache);
                return await _imageCacheService.GetImageReferenceAsync(objectUrl);
            }
            return null;
        }

        /// <summary>
        /// Does nothing until closed captions are enabled and SystemCallLanguage has been settled,
        /// because the subscriber is registered in that language.
        /// </summary>
        public async Task RegisterClosedCaptionsSubscriberAsync(string token)
        {
            if (IsClosedCaptionsEnabled && IsCallActive && _activeCall != null && SystemCallLanguage != null)
            {
                await _activeCall.ClosedCaptions.RegisterSubscriberAsync(token, SystemCallLanguage);
            }
        }

        public async Task UnregisterClosedCaptionsSubscriberAsync(string token)
        {
            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.ClosedCaptions.UnregisterSubscriberAsync(token);
            }
        }

        public async Task SetClosedCaptionsSpokenLanguageAsync(string language)
        {
            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.ClosedCaptions.SetSpokenLanguageAsync(language);
            }
        }

        public async Task SetClosedCaptionsCaptionLanguageAsync(string language)
        {
            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.ClosedCaptions.SetCaptionLanguageAsync(language);
            }
        }

        /// <summary>
        /// Enabling is gated by the custom captions feature flag, but disabling is not, so captions
        /// can still be turned off after the flag changes.
        /// </summary>
        public async Task EnableCustomClosedCaptionsAsync(string localSpokenLanguage)
        {
            if (IsCustomClosedCaptionsFeatureEnabled && IsCallActive && _activeCall != null)
            {
                await _activeCall.CustomClosedCaptions.EnableAsync(localSpokenLanguage);
            }
        }

        public async Task DisableCustomClosedCaptionsAsync()
        {
            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.CustomClosedCaptions.DisableAsync();
            }
        }

        public async Task PauseRecordingAsync()
        {
            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.CallRecording.PauseAsync();
            }
        }

        public async Task ResumeRecordingAsync()
        {
            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.CallRecording.ResumeAsync();
            }
        }

        /// <summary>
        /// Requires a KnowledgeCollectionContext with a collection id on the active call and a
        /// capture drive id in settings. If either is blank, it logs an error and returns without
        /// throwing. Recordings are uploaded to a SharePoint folder path built from the item type,
        /// collection and current user.
        /// </summary>
        public async Task StartRecordingAsync()
        {
            if (IsCallActive && _activeCall != null)
            {
                string collectionId = (ActiveCallInfo.Context as KnowledgeCollectionContext)?.CollectionId ?? string.Empty;
                string driveId = _appConfigurationService.EffectiveSettings?.KnowledgeCaptureDriveId?.EffectiveValue ?? string.Empty;

                if (string.IsNullOrWhiteSpace(collectionId))
                {
                    _logger.LogError("Invalid Collection ID.");
                    return;
                }

                if (string.IsNullOrWhiteSpace(driveId))
                {
                    _logger.LogError("Invalid Drive ID.");
                    return;
                }

                var driveItemFolderPath = KnowledgeCollectionService.BuildSharePointDriveItemFolderPath(KnowledgeItemType.CallRecording, collectionId, _authService.User);
                StartCallRecordingOptions startCallRecordingOptions = new StartCallRecordingOptions
                {
                    SharePointUploadOptions = new SharePointUploadOptions
                    {
                        DriveId = driveId,
                        DriveItemFolderPath = driveItemFolderPath
                    }
                };

                await _activeCall.CallRecording.StartAsync(startCallRecordingOptions);
            }
        }

        public async Task StopRecordingAsync()
        {
            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.CallRecording.StopAsync();
            }
        }

        /// <summary>
        /// Requires the recording blob store to be ready and a local video stream. A recording id
        /// is known only after the SDK start succeeds, and blob storage for it is then opened under
        /// the collection and server call ids. HandleLocalCallRecordingInfoUpdatedAsync ends that
        /// storage once the recording goes inactive.
        /// </summary>
        public async Task StartLocalRecordingAsync()
        {
            if (IsCallActive && IsLocalRecordingAvailable && _activeCall != null && LocalVideoStream != null)
            {
                string collectionId = (ActiveCallInfo.Context as KnowledgeCollectionContext)?.CollectionId ?? string.Empty;
                string serverCallId = await _activeCall.GetServerCallIdAsync();

                if (string.IsNullOrWhiteSpace(collectionId))
                {
                    _logger.LogError("Invalid Collection ID.");
                    return;
                }

                if (string.IsNullOrWhiteSpace(serverCallId))
                {
                    _logger.LogError("Invalid Server Call ID.");
                    return;
                }

                if (await _activeCall.LocalCallRecording.StartAsync())
                {
                    string recordingId = _activeCall.LocalCallRecording.Info.ActiveRecordingId;
                    if (!string.IsNullOrWhiteSpace(recordingId))
                    {
                        await _recordingBlobManagementService.StartRecordingBlobStorageAsync(recordingId, collectionId, serverCallId);
                    }
                }
            }
        }

        public async Task StopLocalRecordingAsync()
        {
            if (IsCallActive && _activeCall != null && LocalVideoStream != null)
            {
                await _activeCall.LocalCallRecording.StopAsync();
            }
        }

        public async Task RejectLocalRecordingRequestAsync()
        {
            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.RejectLocalRecordingRequestAsync();
            }
        }

        public async Task SendStartLocalRecordingRequestAsync(string participantId)
        {
            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.SendStartLocalRecordingRequestAsync(participantId, true, true, false);
            }
        }

        public async Task SendStopLocalRecordingRequestAsync(string participantId)
        {
            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.SendStopLocalRecordingRequestAsync(participantId);
            }
        }

        public async Task RejectMicrophoneControlRequestAsync()
        {
            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.RejectMicrophoneControlRequestAsync();
            }
        }

        public async Task UnmuteRemoteParticipantAsync(string participantId)
        {
            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.UnmuteRemoteParticipantAsync(participantId);
            }
        }

        public async Task RejectCameraControlRequestAsync()
        {
            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.RejectCameraControlRequestAsync();
            }
        }

        public async Task EnableRemoteParticipantCameraAsync(string participantId)
        {
            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.EnableRemoteParticipantCameraAsync(participantId);
            }
        }

        public async Task DisableRemoteParticipantCameraAsync(string participantId)
        {
            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.DisableRemoteParticipantCameraAsync(participantId);
            }
        }

        public async Task RejectFlashlightControlRequestAsync()
        {
            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.RejectFlashlightControlRequestAsync();
            }
        }

        public async Task EnableRemoteParticipantFlashlightAsync(string participantId)
        {
            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.EnableRemoteParticipantFlashlightAsync(participantId);
            }
        }

        public async Task DisableRemoteParticipantFlashlightAsync(string participantId)
        {
            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.DisableRemoteParticipantFlashlighAsync(participantId);
            }
        }

        public async Task RequestRemoteVideoStreamInitializationAsync(IEnumerable<string> ids)
        {
            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.RequestRemoteVideoStreamInitializationAsync(ids);
            }
        }

        public async Task StartFlashlightAsync()
        {
            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.StartFlashlightAsync();
            }
        }

        public async Task StopFlashlightAsync()
        {
            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.StopFlashlightAsync();
            }
        }

        /// <summary>
        /// The constraints are mapped to the SDK type even when no call is active; they are applied
        /// only to an active call.
        /// </summary>
        public async Task SetVideoConstraintsAsync(Models.Call.VideoSendConstraints videoSendConstraints)
        {
            var acsVideoConstraints = new VideoConstraints(_mapper.Map<Models.Call.VideoSendConstraints, VideoSendConstraints>(videoSendConstraints));
            if (IsCallActive && _activeCall != null)
            {
                await _activeCall.SetVideoConstraintsAsync(acsVideoConstraints);
            }
        }

        /// <summary>
        /// Copies the call's state and ignores reports for other call ids. Disconnected cleans up
        /// the call, which also resets CallState. On the first Connected with a server call id, it
        /// fetches the shared call map, subscribes to settings and loads the existing ones. It then
        /// settles SystemCallLanguage and either enables transcription or arms a 10 second fallback
        /// timer.
        /// </summary>
        internal async Task UpdateCallStateAsync(string callId)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                CallState = _activeCall.CallState;

                if (CallState == CallState.Disconnected)
                {
                    await CleanupActiveCallAsync();
                }

                if (CallState == CallState.Connected)
                {
                    var serverCallId = await GetServerCallIdAsync();
                    if (!string.IsNullOrEmpty(serverCallId) && _callSharedMapContainer == null)
                    {
                        _callSharedMapContainer = await _callSharedMapContainerService.GetCallSharedMap(DisplayName, UserId, serverCallId);
                        if (_callSharedMapContainer != null)
                        {
                            _callSharedMapContainer.RegisterCallSettingsCallback(HandleCallSettingsUpdated);
                            await _callSharedMapContainer.LoadCallSettingsForExistingCallAsync();

                            // Meeting calls use the meeting's default spoken language, then the
                            // user's setting, then "en-us", without publishing it.
                            if (ActiveCallInfo.Meeting != null)
                            {
                                SystemCallLanguage = ActiveCallInfo.Meeting.DefaultSpokenLanguage ?? _appConfigurationService.EffectiveSettings?.ClosedCaptionsSpokenLanguage?.EffectiveValue ?? "en-us";
                            }
                            else if (!ActiveCallInfo.IsIncoming)
                            {
                                var userCallLanguage = _appConfigurationService.EffectiveSettings?.ClosedCaptionsSpokenLanguage?.EffectiveValue ?? "en-us";
                                await _callSharedMapContainer.UpdateCallSettings(new Dictionary<string, string>
                                {
                                    { "SystemCallLanguage", userCallLanguage }
                                });

                                SystemCallLanguage = userCallLanguage;
                            }

                            if (SystemCallLanguage != null)
                            {
                                await EnableCallTranscriptionAsync();
                            }
                            else
                            {
                                // Reached when no language is known yet, for example an incoming
                                // one-to-one call whose caller has not published a language. If no
                                // settings update arrives within 10 seconds,
                                // HandleCallSettingsTimer uses the local setting.
                                _callSettingsReadyTimer = new System.Threading.Timer(HandleCallSettingsTimer, null, 10000, -1);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any SystemCallLanguage entry cancels the fallback timer and overwrites the language,
        /// with a null value becoming "en-us". If transcription is already on,
        /// EnableCallTranscriptionAsync does nothing, so a later language change does not restart
        /// it.
        /// </summary>
        private async void HandleCallSettingsUpdated(Dictionary<string, string> callSettings)
        {
            if (IsCallActive && _activeCall != null && callSettings.TryGetValue("SystemCallLanguage", out var systemCallLanguage))
            {
                _callSettingsReadyTimer?.Dispose();
                _callSettingsReadyTimer = null;
                _logger.LogInformation("SystemCallLanguage updated to {systemCallLanguage}", systemCallLanguage);
                SystemCallLanguage = systemCallLanguage ?? "en-us";
                await EnableCallTranscriptionAsync();
            }
        }

        /// <summary>
        /// Runs once on a thread-pool thread. It acts only if no language arrived in the meantime;
        /// otherwise it just disposes itself.
        /// </summary>
        private async void HandleCallSettingsTimer(object? stateInfo)
        {
            _callSettingsReadyTimer?.Dispose();
            _callSettingsReadyTimer = null;
            if (IsCallActive && _activeCall != null && SystemCallLanguage == null)
            {
                var userCallLanguage = _appConfigurationService.EffectiveSettings?.ClosedCaptionsSpokenLanguage?.EffectiveValue ?? "en-us";
                _logger.LogError("Timed out waiting for SystemCallLanguage. Using local setting of {userCallLanguage}", userCallLanguage);
                SystemCallLanguage = userCallLanguage;
                await EnableCallTranscriptionAsync();
            }
        }

        internal void UpdateMuteState()
        {
            if (IsCallActive && _activeCall != null)
            {
                IsMuted = _activeCall.IsMuted;
            }
        }

        /// <summary>
        /// UpdateLocalVideoStreamInfo is called unconditionally, but it applies the same call id
        /// check itself.
        /// </summary>
        internal void UpdateLocalVideoStream(string callId)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                LocalVideoStream = _activeCall.LocalVideoStream;
            }

            UpdateLocalVideoStreamInfo(callId);
        }

        internal void UpdateLocalVideoStreamInfo(string callId)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                LocalVideoStreamInfo = _activeCall.LocalVideoStream != null ? _activeCall.LocalVideoStream.LocalVideoStreamInfo : EmptyLocalVideoStreamInfo;
            }
        }

        internal void UpdateLocalScreenShareVideoStream(string callId)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                // Computed before the assignment so that only a change from sharing to not sharing
                // broadcasts ScreenShareStopped with this user's id.
                var stoppedSharing = LocalScreenShareVideoStream != null && _activeCall.LocalScreenShareVideoStream == null;
                LocalScreenShareVideoStream = _activeCall.LocalScreenShareVideoStream;

                if (stoppedSharing)
                {
                    MessengerService.Send(new CallServiceIdentifierMessage(CallServiceMessageType.ScreenShareStopped, UserId));
                }
            }
        }

        internal void UpdateIsScreenSharingOn(string callId)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                IsScreenSharingOn = _activeCall.IsScreenSharingOn;

                // On native Android, the capture service is stopped once the SDK reports sharing
                // off, so frames stop being produced.
                if (!IsScreenSharingOn && _isAndroidNative)
                {
                    _screenCaptureService.Stop();
                }
            }
        }

        internal void HandleCallScenarioUpdated(string callId)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                // A call counts as a group call only when it has a group id and the SDK reports a
                // multiparty scenario. InitializeActiveCallInternal uses the same rule.
                IsGroupCall = !string.IsNullOrEmpty(_activeCall.GroupId) && _activeCall.CallScenario == CallInformationScenario.Multiparty;
            }
        }

        internal void HandleRemoteVideoStreamsUpdated(string callId)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                RemoteParticipantInfos = _activeCall.RemoteParticipantInfos;
            }
        }

        internal void HandleRemoteParticipantsUpdated(string callId, IEnumerable<RemoteParticipantInfo>? added = null, IEnumerable<RemoteParticipantInfo>? removed = null)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                RemoteParticipantInfos = _activeCall.RemoteParticipantInfos;

                // A RemoteParticipantStateChanged message is sent only when the caller supplied
                // added or removed participants. Plain refreshes just update the list.
                if (added != null || removed != null)
                {
                    MessengerService.Send(new CallMessage(CallMessageType.RemoteParticipantStateChanged, _activeCall.CallState, added, removed));
                }
            }
        }

        internal async Task UpdateIncomingCallInfoAsync(string callId)
        {
            if (IsIncomingActive && _incomingCall != null && _incomingCall.Id == callId)
            {
                // A ringing call that ends before it is answered is reported as missed and
                // cleared.
                if (_incomingCall.Ended)
                {
                    NotificationHelper.RaiseInfo(CallNotificationCode.MissedCall);
                    await CleanupIncomingCallAsync();
                }
                else
                {
                    IncomingCallInfo = _incomingCall.Info;
                }
            }
        }

        internal void UpdateSpotlightedParticipants(string callId)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                // ToList hands observers a new list instance each time. The generated setter
                // compares references, so every update raises a change notification.
                SpotlightedParticipants = _activeCall.SpotlightedParticipants.ToList();
            }
        }

        internal void UpdateTotalParticipantCount(string callId)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                TotalParticipantCount = _activeCall.TotalParticipantCount;
            }
        }

        /// <summary>
        /// Ignores other calls. cameraStartFailed is surfaced only while this service has started
        /// the camera. A true value arms a one-second timer before notifying, and a false value
        /// cancels a pending timer. For example, true at 0 ms followed by false at 400 ms raises
        /// nothing. Every other diagnostic is raised immediately.
        /// </summary>
        internal void UserFacingDiagnosticsForMedia(string callId, string diagnostic, bool value)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                _logger.LogInformation("UserFacingDiagnosticsForMedia: {diagnostic} {value}", diagnostic, value);

                if (diagnostic == "cameraStartFailed")
                {
                    if (_cameraStarted)
                    {
                        if (value)
                        {
                            _cameraStartFailedTimer = new System.Threading.Timer((parm) =>
                            {
                                NotificationHelper.RaiseInfo(CallNotificationCode.UserFacingDiagnostic, diagnostic, value);
                            }, null, 1000, -1);
                        }
                        else if (_cameraStartFailedTimer != null)
                        {
                            _cameraStartFailedTimer.Change(-1, -1);
                            _cameraStartFailedTimer.Dispose();
                            _cameraStartFailedTimer = null;
                        }
                    }
                }
                else
                {
                    NotificationHelper.RaiseInfo(CallNotificationCode.UserFacingDiagnostic, diagnostic, value);
                }
            }
        }

        internal void UpdateDominantSpeakers(string callId)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                DominantSpeakers = _activeCall.DominantSpeakers.ToList();
            }
        }

        internal void HandleParticipantControlCapabilitiesUpdated(string callId)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                ParticipantControlCapabilities = _activeCall.RemoteParticipantControl.Capabilities.ToList();
            }
        }

        internal void HandleLocalRecordingParticipantsUpdated(string callId)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                LocalRecordingParticipants = _activeCall.RemoteParticipantControl.LocalRecordingParticipants.ToList();
                // The aggregate recording flag is refreshed after every participant list change so
                // that start and stop notices follow the new list.
                UpdateIsAnyLocalRecordingActive();
            }
        }

        internal void HandleMicrophoneEnabledStatesUpdated(string callId)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                MicrophoneEnabledStates = _activeCall.RemoteParticipantControl.MicrophoneEnabledStates.ToList();
            }
        }

        internal void HandleCameraEnabledStatesUpdated(string callId)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                CameraEnabledStates = _activeCall.RemoteParticipantControl.CameraEnabledStates.ToList();
            }
        }

        internal void HandleFlashlightEnabledStatesUpdated(string callId)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                FlashlightEnabledStates = _activeCall.RemoteParticipantControl.FlashlightEnabledStates.ToList();
            }
        }

        /// <summary>
        /// When the blob store is not ready, every request is rejected automatically. Otherwise
        /// only Start requests are surfaced to the user as a notification, and other request types
        /// are not.
        /// </summary>
        internal async void RaiseLocalRecordingRequestNotification(string callId, LocalRecordingRequest localRecordingRequest)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                if (IsLocalRecordingAvailable)
                {
                    if (localRecordingRequest.RequestType == Models.Call.LocalRecordingRequestType.Start)
                    {
                        NotificationHelper.RaiseNormal(CallNotificationCode.LocalRecordingRequestReceived, localRecordingRequest);
                    }
                }
                else
                {
                    await RejectLocalRecordingRequestAsync();
                }
            }
        }

        internal void RaiseMicrophoneControlRequestNotification(string callId, ParticipantControlEnableRequest request)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                NotificationHelper.RaiseNormal(CallNotificationCode.MicrophoneControlRequestReceived, request);
            }
        }

        internal void RaiseCameraControlRequestNotification(string callId, ParticipantControlEnableRequest request)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                NotificationHelper.RaiseNormal(CallNotificationCode.CameraControlRequestReceived, request);
            }
        }

        internal void RaiseFlashlightControlRequestNotification(string callId, ParticipantControlEnableRequest request)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                NotificationHelper.RaiseNormal(CallNotificationCode.FlashlightControlRequestReceived, request);
            }
        }

        /// <summary>
        /// Notifies only on transitions. For example, false then true raises LocalRecordingStarted,
        /// true then true raises nothing, and true then false raises LocalRecordingStopped.
        /// </summary>
        private void UpdateIsAnyLocalRecordingActive()
        {
            var isAnyLocalRecordingActive = LocalRecordingParticipants.Any(x => x.IsActive);
            if(_isAnyLocalRecordingActive  != isAnyLocalRecordingActive)
            {
                _isAnyLocalRecordingActive = isAnyLocalRecordingActive;

                if (_isAnyLocalRecordingActive)
                {
                    NotificationHelper.RaiseInfo(CallNotificationCode.LocalRecordingStarted);
                }
                else
                {
                    NotificationHelper.RaiseInfo(CallNotificationCode.LocalRecordingStopped);
                }
            }
        }

        /// <summary>
        /// Recomputes the feature flags from app configuration. Closed captions need both the
        /// feature flag and the tenant setting, and custom captions additionally need closed
        /// captions on. Agent-level settings are pushed only when an agent exists. Otherwise
        /// InitializeClientAsync reads the same settings when it creates the agent.
        /// </summary>
        private async void HandleAppConfigMessage(object o, AppConfigurationMessage loginMessage)
        {
            IsClosedCaptionsEnabled = await _appConfigurationService.IsEnabledAsync("ClosedCaptions") && (_appConfigurationService.EffectiveSettings?.ClosedCaptionsEnabled?.EffectiveValue ?? false);
            IsCustomClosedCaptionsFeatureEnabled = IsClosedCaptionsEnabled && await _appConfigurationService.IsEnabledAsync("CustomClosedCaptions") && (_appConfigurationService.EffectiveSettings?.CustomClosedCaptionsEnabled?.EffectiveValue ?? false);

            if (_acsCallAgent != null)
            {
                _acsCallAgent.SetClosedCaptionsTranslationEnabled(_appConfigurationService.EffectiveSettings?.ClosedCaptionsTranslationEnabled?.EffectiveValue ?? false);

                var callRecordingEnabled = await _appConfigurationService.IsEnabledAsync("CallRecording") && (_appConfigurationService.EffectiveSettings?.CallRecordingEnabled?.EffectiveValue ?? false);
                _acsCallAgent.SetCallRecordingEnabled(callRecordingEnabled);

                _acsCallAgent.SetParticipantControlOptions(GetParticipantControlOptionsFromAppConfiguration());
            }

            IsSpotlightImageInCallRecordingEnabled = await _appConfigurationService.IsEnabledAsync("SpotlightImageInCallRecording");

            IsParticipantsListFeatureEnabled = await _appConfigurationService.IsEnabledAsync("ParticipantsList");
        }

        /// <summary>
        /// If no ringing call exists yet, the push is handed to the agent so that it surfaces the
        /// call, and the answer is parked until InitializeIncomingCall sees a matching call id. If
        /// the call is already ringing, the answer is applied now. With neither an agent nor a
        /// ringing call, the message is dropped.
        /// </summary>
        private async void HandlePushNotificationCallMessage(object o, PushNotificationCallMessage message)
        {
            if (message.Type == PushNotificationCallActionMessageType.HandleIncomingCall)
            {
                if (_incomingCall == null && _acsCallAgent != null)
                {
                    await _acsCallAgent.HandlePushNotificationAsync(message.CallPushNotificationContext.IncomingCallContext);
                    _pendingPushContext = message.CallPushNotificationContext;
                }
                else if (_incomingCall != null)
                {
                    await ProcessCallPushContextAsync(message.CallPushNotificationContext);
                }
            }
        }

        private void HandlePushNotificationMeetingMessage(object o, PushNotificationMeetingMessage message)
        {
            if (message.Type == PushNotificationMeetingActionMessageType.HandleMeetingStarted)
            {
                ProcessMeetingPushContextAsync(message.MeetingPushNotificationContext);
            }
        }

        /// <summary>
        /// Only spotlight changes for this user matter. Stopped tears down the image stream.
        /// Updated clears the image id so the repaint timer stops drawing the old image until
        /// StartSpotlightImageVideoStreamAsync supplies a new id.
        /// </summary>
        private async void HandleSpotlightImageMessage(object o, SpotlightImageMessage spotlightImageMessage)
        {
            if (spotlightImageMessage.SpotlightedImage.UserId == UserId)
            {
                if (spotlightImageMessage.Type == SpotlightImageMessageType.SpotlightStopped)
                {
                    await StopSpotlightImageVideoStreamAsync();
                }
                else if (spotlightImageMessage.Type == SpotlightImageMessageType.SpotlightUpdated)
                {
                    _spotlightImageRawMediaStreamImageId = string.Empty;
                }
            }
        }

        /// <summary>
        /// Turns container lifecycle messages into user notices. Connect with a container shows
        /// "restored" only after a retrying notice was shown. Connect without one is an error.
        /// Disconnect resets the flags and _cameraStarted. A final create failure is an error and
        /// resets the flag. Retrying raises its error once until reset. Any exception is logged and
        /// reported as a missing container.
        /// </summary>
        private void HandleCallContainerMessage(object s, CallContainerMessage callContainerMessage)
        {
            try
            {
                if (callContainerMessage.Type == CallContainerMessageType.Connect)
                {
                    if (callContainerMessage.Container != null)
                    {
                        if (_callContainerRetryNotificationSent)
                        {
                            NotificationHelper.RaiseNormal(CallNotificationCode.CallHasNoContainerRestored);

                            _callContainerRetryNotificationSent = false;
                        }
                    }
                    else
                    {
                        NotificationHelper.RaiseError(CallNotificationCode.CallHasNoContainer);
                    }
                }
                else if (callContainerMessage.Type == CallContainerMessageType.Disconnect)
                {
                    _cameraStarted = false;
                    _callContainerRetryNotificationSent = false;
                }
                else if (callContainerMessage.Type == CallContainerMessageType.CreateFailure)
                {
                    NotificationHelper.RaiseError(CallNotificationCode.CallHasNoContainer);
                    _callContainerRetryNotificationSent = false;
                }
                else if (callContainerMessage.Type == CallContainerMessageType.CreateFailureRetrying)
                {
                    if (!_callContainerRetryNotificationSent)
                    {
                        _callContainerRetryNotificationSent = true;
                        NotificationHelper.RaiseError(CallNotificationCode.CallHasNoContainerRetrying);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "HandleCallContainerMessage: Call Container Message could not be handled: {Message}", e.Message);
                NotificationHelper.RaiseError(CallNotificationCode.CallHasNoContainer);
            }
        }

        /// <summary>
        /// Decline rejects the call, and any other non-None action accepts it, with video only for
        /// AcceptVideo. IsProcessingPushNotification is cleared by CleanupIncomingCallAsync, which
        /// both paths reach, or directly when there is no action.
        /// </summary>
        private async Task ProcessCallPushContextAsync(CallPushNotificationContext pushContext)
        {
            IsProcessingPushNotification = true;
            if (pushContext.ResponseAction == CallPushNotificationResponseActionType.Decline)
            {
                await RejectIncomingCallAsync();
            }
            else if (pushContext.ResponseAction != CallPushNotificationResponseActionType.None)
            {
                await AcceptIncomingCallAsync(pushContext.ResponseAction == CallPushNotificationResponseActionType.AcceptVideo);
            }
            else
            {
                IsProcessingPushNotification = false;
            }
        }

        private void ProcessMeetingPushContextAsync(MeetingPushNotificationContext pushContext)
        {
            if (pushContext.ResponseAction == MeetingPushNotificationResponseActionType.OpenMeeting)
            {
                NotificationHelper.RaiseNormal(CallNotificationCode.JoinMeetingFromNotification, pushContext);
            }
        }

        private Task InitializeAsync()
        {
            RegisterEvents();

            return Task.CompletedTask;
        }

        private void RegisterEvents()
        {
            // Registers this instance for every IRecipient<T> it implements: ACS token, login and
            // recording blob store messages.
            MessengerService.RegisterAll(this);
            _deviceManagerService.NotificationRaised += HandleDeviceManagerNotifications;
        }

        /// <summary>
        /// A camera change during an active call switches the source of the existing video stream
        /// instead of stopping and restarting it.
        /// </summary>
        private async void HandleDeviceManagerNotifications(NotificationArgs<DeviceManagerNotificationCode, object?> notification)
        {
            if (notification.Code == DeviceManagerNotificationCode.SelectedCameraChanged && IsCallActive && _activeCall != null)
            {
                var selectedCamera = await _deviceManagerService.GetSelectedCameraAsync();
                if (selectedCamera.HasValue)
                {
                    _logger.LogInformation("{Class}.{Method}() - switching video stream source to: {CameraName}", nameof(CallService), nameof(HandleDeviceManagerNotifications), selectedCamera.HasValue ? selectedCamera.Value.Name : null);
                    await _activeCall.SwitchSourceAsync(_mapper.Map<VideoDeviceInfo>(selectedCamera));
                }
            }
        }

        /// <summary>
        /// TokenAvailable always attempts registration, and RegisterAsync throws unless the service
        /// is Unregistered. Revocation unregisters only from Registered.
        /// </summary>
        public async void Receive(AcsTokenMessage acsTokenMessage)
        {
            if (acsTokenMessage.Type == AcsTokenMessageType.TokenAvailable)
            {
                await RegisterAsync(acsTokenMessage.AcsDisplayName, acsTokenMessage.AcsUserId, acsTokenMessage.AcsAccessToken);
            }
            else if (acsTokenMessage.Type == AcsTokenMessageType.TokenRevoked && RegistrationState == RegistrationState.Registered)
            {
                await UnregisterAsync();
            }
        }

        /// <summary>
        /// Logging out clears the tenant id. An existing agent gets the new value immediately;
        /// otherwise it is used when the next agent is created.
        /// </summary>
        public void Receive(LoginMessage loginMessage)
        {
            if (loginMessage.Type == LoginMessageType.LoggedIn)
            {
                _tenantId = loginMessage.User?.TenantId ?? string.Empty;
            }
            else
            {
                _tenantId = string.Empty;
            }

            if (_acsCallAgent != null)
            {
                _acsCallAgent.TenantId =  _tenantId;
            }
        }

        public void Receive(RecordingBlobObjectStoreMessage message)
        {
            if(message.Type == RecordingBlobObjectStoreMessageType.DbCreated)
            {
                // The flag is only ever raised here; this handler never resets it.
                IsLocalRecordingAvailable = true;
            }
        }

        /// <summary>
        /// Creates the call client and hands it to the device manager. It detects the platform,
        /// builds the token credential and the agent options from app configuration, then creates
        /// the agent and subscribes to its events. Returns true only when the agent exists. On
        /// false, a created client is left for RegisterAsync to shut down.
        /// </summary>
        private async Task<bool> InitializeClientAsync(string displayName, string accessToken, bool refreshProactively)
        {
            _acsCallClient = await _acsService.CreateCallClientAsync();
            if (_acsCallClient != null)
            {
                if (_deviceManagerService is DeviceManagerService dms)
                {
                    await dms.InitializeCallClientAsync(_acsCallClient);
                }

                var env = await _acsCallClient.GetEnvironmentInfoAsync();
                _platformType = env?.Environment?.PlatformType ?? PlatformType.Unknown;

                // Native Android means an Android platform outside a browser. Screen sharing and
                // device permissions take the raw-stream and capture-service path there.
                _isAndroidNative = _platformType == PlatformType.Android && !OperatingSystem.IsBrowser();

                // For example, a desktop browser or native Android gives true, while a browser on
                // Android or iOS, or any iOS build, gives false.
                IsScreenShareSupported = (OperatingSystem.IsBrowser() && _platformType != PlatformType.Android && _platformType != PlatformType.iOS)
                    || (!OperatingSystem.IsBrowser() && _platformType != PlatformType.iOS);

                // Refreshes the token through the token service when the SDK asks. Proactive
                // refresh comes from RegisterAsync.
                var communicationTokenCredential = new CommunicationTokenCredential(accessToken,
                    refreshProactively, async () => await _acsAccessTokenService.RefreshAcsAccessToken());

                var callRecordingEnabled = await _appConfigurationService.IsEnabledAsync("CallRecording") && (_appConfigurationService.EffectiveSettings?.CallRecordingEnabled?.EffectiveValue ?? false);
                var callRecordingOptions = new CallRecordingOptions(new CallRecordingClient(_callRecordingHttpClient, "callrecording"), callRecordingEnabled);
                var closedCaptionsTranslationEnabled = _appConfigurationService.EffectiveSettings?.ClosedCaptionsTranslationEnabled?.EffectiveValue ?? false;
                var translationOptions = new CaptionTranslationOptions(closedCaptionsTranslationEnabled, _captionTranslationHttpClient);
                var customClosedCaptionsOptions = new CustomClosedCaptionsOptions
                {
                    AuthTokenClient = new AuthTokenClient(_customClosedCaptionsHttpClient, "api/AzureSpeech/token"),
                    Region = _settingsProvider.CustomClosedCaptionsSettings?.Region ?? string.Empty,
                    ServerTimestampClient = new ServerTimestampClient(_timestampHttpClient, string.Empty)
                };

                var callAgentOptions = new CallAgentOptions(translationOptions, customClosedCaptionsOptions, callRecordingOptions, GetParticipantControlOptionsFromAppConfiguration());

                _acsCallAgent = await _acsCallClient.CreateCallAgentAsync(displayName, _tenantId, communicationTokenCredential, callAgentOptions);

                if (_acsCallAgent != null)
                {
                    _acsCallAgent.IncomingCall += AcsCallAgent_IncomingCall;
                    _acsCallAgent.CallsCollectionChanged += AcsCallAgent_CallsCollectionChanged;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unsubscribes before shutting down so that no events reach a disposed agent. The agent is
        /// shut down before the client that created it.
        /// </summary>
        private async Task CleanupClientAsync()
        {
            if (_acsCallAgent != null)
            {
                _acsCallAgent.IncomingCall -= AcsCallAgent_IncomingCall;
                _acsCallAgent.CallsCollectionChanged -= AcsCallAgent_CallsCollectionChanged;
                await _acsCallAgent.ShutdownAsync();
                _acsCallAgent = null;
            }

            if (_acsCallClient != null)
            {
                await _acsCallClient.ShutdownAsync();
                _acsCallClient = null;
            }
        }

        /// <summary>
        /// Seeds every mirrored property from the new call, copying the lists. IsCallActive is set
        /// last, so the callbacks that check it start acting only once the snapshot is complete.
        /// </summary>
        private void InitializeActiveCallInternal(Call.Call call)
        {
            Guard.IsNotNull(call, nameof(call));

            CallState = call.CallState;
            DominantSpeakers = call.DominantSpeakers.ToList();
            IsGroupCall = !string.IsNullOrEmpty(call.GroupId) && call.CallScenario == CallInformationScenario.Multiparty;
            IsMuted = call.IsMuted;
            IsScreenSharingOn = call.IsScreenSharingOn;
            LocalRecordingParticipants = call.RemoteParticipantControl.LocalRecordingParticipants.ToList();
            LocalVideoStream = call.LocalVideoStream;
            LocalVideoStreamInfo = call.LocalVideoStream != null ? call.LocalVideoStream.LocalVideoStreamInfo : EmptyLocalVideoStreamInfo;
            LocalScreenShareVideoStream = call.LocalScreenShareVideoStream;
            TotalParticipantCount = call.TotalParticipantCount;
            RemoteParticipantInfos = call.RemoteParticipantInfos;
            SpotlightedParticipants = call.SpotlightedParticipants.ToList();
            ClosedCaptionsInfo = call.ClosedCaptions.Info;
            CustomClosedCaptionsInfo = call.CustomClosedCaptions.Info;
            CallRecordingInfo = call.CallRecording.Info;
            LocalCallRecordingInfo = call.LocalCallRecording.Info;
            ParticipantControlCapabilities = call.RemoteParticipantControl.Capabilities.ToList();
            MicrophoneEnabledStates = call.RemoteParticipantControl.MicrophoneEnabledStates.ToList();
            CameraEnabledStates = call.RemoteParticipantControl.CameraEnabledStates.ToList();
            FlashlightEnabledStates = call.RemoteParticipantControl.FlashlightEnabledStates.ToList();
            UpdateIsAnyLocalRecordingActive();
            IsCallActive = true;
        }

        /// <summary>
        /// Wraps the SDK call with this service as its owner and records the meeting and its topic
        /// along with the context. Nothing happens when no client exists.
        /// </summary>
        private void InitializeActiveCall(ICall acsCall, bool isIncoming, string? callerId, Meeting? meeting, object? context = null)
        {
            if (_acsCallClient != null)
            {
                _activeCall = new Call.Call(this, _mapper, isIncoming, callerId, acsCall);
                ActiveCallInfo = new CallInfo(_activeCall.Info.CallId, meeting, _activeCall.Info.IsIncoming, meeting.Topic, context, _activeCall.Info.CallerId);

                InitializeActiveCallInternal(_activeCall);
            }
        }

        /// <summary>
        /// Same as the meeting overload but with no meeting; a null topic becomes an empty string.
        /// </summary>
        private void InitializeActiveCall(ICall acsCall, bool isIncoming, string? callerId, string? topic = null, object? context = null)
        {
            if (_acsCallClient != null)
            {
                _activeCall = new Call.Call(this, _mapper, isIncoming, callerId, acsCall);
                ActiveCallInfo = new CallInfo(_activeCall.Info.CallId, null, _activeCall.Info.IsIncoming, topic ?? string.Empty, context, _activeCall.Info.CallerId);

                InitializeActiveCallInternal(_activeCall);
            }
        }

        /// <summary>
        /// While the call rings, the context is stored on IncomingCallInfo, where
        /// AcceptIncomingCallAsync picks it up. After acceptance it replaces the context on
        /// ActiveCallInfo, but only for incoming calls.
        /// </summary>
        public void SetContextForIncomingCall(object? context = null)
        {
            if (IsIncomingActive)
            {
                IncomingCallInfo = new IncomingCallInfo(IncomingCallInfo.CallId, IncomingCallInfo.CallerId, IncomingCallInfo.CallerName, context);
            }
            else if (IsCallActive && ActiveCallInfo.IsIncoming)
            {
                ActiveCallInfo = new CallInfo(ActiveCallInfo.CallId, ActiveCallInfo.Meeting, ActiveCallInfo.IsIncoming, ActiveCallInfo.Topic, context, ActiveCallInfo.CallerId);
            }
        }

        public void RaiseOpenChatInCallFromNotification()
        {
            NotificationHelper.RaiseNormal(CallNotificationCode.OpenChatInCallFromNotification);
        }

        /// <summary>
        /// Teardown order matters. The spotlight stream and transcription are stopped while
        /// _activeCall still exists, because both use it, and only then is the call disposed.
        /// Pending shared-map work is cancelled before the map is disconnected. Every step checks
        /// for null, so this also runs when no call exists, as after failed joins or on unregister.
        /// </summary>
        private async Task CleanupActiveCallAsync()
        {
            _localVideoStoppedBySpotlightedImageStream = false;
            await CleanupSpotlightImageVideoStreamAsync();
            await DisableCallTranscriptionAsync();

            if (_activeCall != null)
            {
                await _activeCall.DisposeAsync();
                _activeCall = null;
            }

            if (_isAndroidNative)
            {
                _screenCaptureService.Stop();
            }

            _callSharedMapContainerService.Cancel();
            if (_callSharedMapContainer != null)
            {
                await _callSharedMapContainerService.DisconnectAsync(_callSharedMapContainer);
                _callSharedMapContainer = null;
            }

            // The lists are cleared in place, so the reference is unchanged and the generated
            // setter would not notify; PropertyChanged is therefore raised by hand.
            LocalRecordingParticipants.Clear();
            OnPropertyChanged(nameof(LocalRecordingParticipants));
            UpdateIsAnyLocalRecordingActive();

            RemoteParticipantInfos.Clear();
            OnPropertyChanged(nameof(RemoteParticipantInfos));

            SpotlightedParticipants.Clear();
            OnPropertyChanged(nameof(SpotlightedParticipants));

            ParticipantControlCapabilities.Clear();
            OnPropertyChanged(nameof(ParticipantControlCapabilities));

            MicrophoneEnabledStates.Clear();
            OnPropertyChanged(nameof(MicrophoneEnabledStates));

            CameraEnabledStates.Clear();
            OnPropertyChanged(nameof(CameraEnabledStates));

            FlashlightEnabledStates.Clear();
            OnPropertyChanged(nameof(FlashlightEnabledStates));

            CallState = CallState.Disconnected;
            ActiveCallInfo = EmptyCallInfo;
            ClosedCaptionsInfo = EmptyClosedCaptionsInfo;
            CustomClosedCaptionsInfo = EmptyCustomClosedCaptionsInfo;
            CallRecordingInfo = EmptyCallRecordingInfo;
            LocalCallRecordingInfo = EmptyLocalCallRecordingInfo;
            LocalVideoStreamInfo = EmptyLocalVideoStreamInfo;
            LocalVideoStream = null;
            LocalScreenShareVideoStream = null;
            IsCallActive = false;
            IsGroupCall = false;
            IsMuted = false;
            IsScreenSharingOn = false;
            IsTeamsMeeting = false;
            SystemCallLanguage = null;

            // Stops a pending language fallback so it cannot fire into the next call.
            _callSettingsReadyTimer?.Dispose();
            _callSettingsReadyTimer = null;
        }

        /// <summary>
        /// Tracks the ringing call and applies a parked push answer if its call id matches. The
        /// parked answer is discarded when the ids differ, so it cannot apply to a later call.
        /// </summary>
        private void InitializeIncomingCall(IIncomingCall acsIncomingCall)
        {
            if (_acsCallClient != null)
            {
                _incomingCall = new IncomingCall(this, acsIncomingCall);
                IncomingCallInfo = _incomingCall.Info;
                IsIncomingActive = true;

                if (_pendingPushContext != null)
                {
                    if (_pendingPushContext.CallId == _incomingCall.Info.CallId)
                    {
                        var context = _pendingPushContext;

                        //QUEUE this to run on a separate thread since it requires thread via JS interop
                        _ = Task.Run(async () =>
                        {
                            await ProcessCallPushContextAsync(context);
                        });
                    }
                    _pendingPushContext = null;
                }
            }
        }

        /// <summary>
        /// Disposes and forgets the ringing call and resets its info and the push-processing and
        /// incoming flags.
        /// </summary>
        private async Task CleanupIncomingCallAsync()
        {
            if (_incomingCall != null)
            {
                await _incomingCall.DisposeAsync();
                _incomingCall = null;
            }

            IncomingCallInfo = EmptyIncomingCallInfo;
            IsProcessingPushNotification = false;
            IsIncomingActive = false;
        }

        /// <summary>
        /// Only one call is handled at a time. While a call rings or is active, the new one is only
        /// reported as missed and is not tracked.
        /// </summary>
        private void AcsCallAgent_IncomingCall(object? sender, IncomingCallEventArgs e)
        {
            if (IsIncomingActive || IsCallActive)
            {
                NotificationHelper.RaiseInfo(CallNotificationCode.MissedCall);
            }
            else
            {
                InitializeIncomingCall(e.IncomingCall);
            }
        }

        /// <summary>
        /// Once the agent reports no calls left while an active call is still tracked, any ringing
        /// call state is cleared.
        /// </summary>
        private async void AcsCallAgent_CallsCollectionChanged(object? sender, EventArgs e)
        {
            if (_activeCall != null && _acsCallAgent?.Calls.Count == 0)
            {
                await CleanupIncomingCallAsync();
            }
        }

        /// <summary>
        /// On native Android, any previous raw stream is closed and a new one is initialised at 720
        /// by 1280 before sharing starts. Capture frames then fill it through
        /// OnScreenCaptureImageAvailable. Other platforms let the SDK capture the screen.
        /// </summary>
        private async Task StartLocalScreenSharingInternalAsync()
        {
            if (IsScreenShareSupported && IsCallActive && _activeCall != null)
            {
                if (_isAndroidNative)
                {
                    if (_customScreenShareMediaStream != null)
                    {
                        await _customScreenShareMediaStream.CloseAsync();
                        _customScreenShareMediaStream = null;
                    }

                    _customScreenShareMediaStream = _acsService.CreateRawMediaStream();

                    if (_customScreenShareMediaStream != null)
                    {
                        await _customScreenShareMediaStream.InitializeAsync(720, 1280);
                        await _activeCall.StartLocalScreenSharingAsync(_customScreenShareMediaStream);
                    }
                }
                else
                {
                    await _activeCall.StartLocalScreenSharingAsync();
                }
            }
        }

        /// <summary>
        /// Runs for each IsStarted change of the capture service. Started begins sharing, and
        /// stopped goes through the full stop path. Nothing happens without an active call.
        /// </summary>
        private async void HandleScreenCaptureIsStartedChanged()
        {
            if (IsCallActive && _activeCall != null)
            {
                if (_screenCaptureService.IsStarted)
                {
                    _logger.LogInformation("CallService.HandleScreenCaptureIsStartedChanged - calling StartLocalScreenSharingInternalAsync");
                    await StartLocalScreenSharingInternalAsync();
                }
                else
                {
                    _logger.LogInformation("CallService.HandleScreenCaptureIsStartedChanged - calling StopLocalScreenSharingAsync");
                    await StopLocalScreenSharingAsync();
                }
            }
        }

        /// <summary>
        /// Skipped for Teams meetings and when the tenant setting or the feature flag is off.
        /// Inside the lock, transcription is enabled only if it is not already on and a language is
        /// known. A notice is raised only by the invocation that turned it on. So if the settings
        /// callback and the fallback timer race, the second sees it already on and raises nothing.
        /// </summary>
        private async Task EnableCallTranscriptionAsync()
        {
            var tenantSettingEnabled = _appConfigurationService.EffectiveSettings?.TranscriptionEnabled?.EffectiveValue ?? false;
            var featureEnabled = await _appConfigurationService.IsEnabledAsync("CallTranscription");

            if (!IsTeamsMeeting && tenantSettingEnabled && featureEnabled)
            {
                bool callTranscriptionStateUpdated = false;

                try
                {
                    await _transcriptionLock.WaitAsync();

                    if (!IsCallTranscriptionOn && _activeCall != null && SystemCallLanguage != null)
                    {
                        var success = await _activeCall.CallTranscription.EnableAsync(_captionIngestHttpClient, SystemCallLanguage);

                        IsCallTranscriptionOn = success;
                        callTranscriptionStateUpdated = IsCallTranscriptionOn;
                    }
                }
                finally
                {
                    _transcriptionLock.Release();
                }

                if (IsCallTranscriptionOn && callTranscriptionStateUpdated && _activeCall != null && IsCallActive)
                {
                    NotificationHelper.RaiseInfo(CallNotificationCode.CallTranscriptionEnabled);
                }
            }
        }

        /// <summary>
        /// The flag is reset even when no call object remains. The disabled notice is raised only
        /// when this invocation turned transcription off.
        /// </summary>
        private async Task DisableCallTranscriptionAsync()
        {
            bool callTranscriptionStateUpdated = false;

            try
            {
                await _transcriptionLock.WaitAsync();

                if (IsCallTranscriptionOn)
                {
                    if (_activeCall != null)
                    {
                        await _activeCall.CallTranscription.DisableAsync();
                    }

                    IsCallTranscriptionOn = false;
                    callTranscriptionStateUpdated = !IsCallTranscriptionOn;
                }
            }
            finally
            {
                _transcriptionLock.Release();
            }

            if (!IsCallTranscriptionOn && callTranscriptionStateUpdated)
            {
                NotificationHelper.RaiseInfo(CallNotificationCode.CallTranscriptionDisabled);
            }
        }

        internal void HandleClosedCaptionsInfoUpdated(string callId)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                ClosedCaptionsInfo = _activeCall.ClosedCaptions.Info;
            }
        }

        /// <summary>
        /// Forwards captions for the active call to ClosedCaptionsReceived subscribers.
        /// </summary>
        internal void HandleClosedCaptionsReceived(string callId, ClosedCaptionsReceivedInfo closedCaptionsReceivedInfo)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                ClosedCaptionsReceived?.Invoke(this, new ClosedCaptionsReceivedEventArgs(closedCaptionsReceivedInfo));
            }
        }

        internal void HandleCustomClosedCaptionsInfoUpdated(string callId)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                CustomClosedCaptionsInfo = _activeCall.CustomClosedCaptions.Info;
            }
        }

        /// <summary>
        /// The old flags are read before the new info is stored. ACS and Teams recordings are
        /// compared separately, so each start or stop raises its own notice. For example, ACS going
        /// from false to true with Teams unchanged raises only CallRecordingStarted.
        /// </summary>
        internal void HandleCallRecordingInfoUpdated(string callId)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                var oldIsAcsRecordingStarted = CallRecordingInfo.IsAcsRecordingStarted;
                var oldIsTeamsRecordingStarted = CallRecordingInfo.IsTeamsRecordingStarted;

                CallRecordingInfo = _activeCall.CallRecording.Info;

                if (oldIsAcsRecordingStarted != _activeCall.CallRecording.Info.IsAcsRecordingStarted)
                {
                    NotificationHelper.RaiseInfo(_activeCall.CallRecording.Info.IsAcsRecordingStarted ? CallNotificationCode.CallRecordingStarted : CallNotificationCode.CallRecordingStopped);
                }

                if (oldIsTeamsRecordingStarted != _activeCall.CallRecording.Info.IsTeamsRecordingStarted)
                {
                    NotificationHelper.RaiseInfo(_activeCall.CallRecording.Info.IsTeamsRecordingStarted ? CallNotificationCode.TeamsCallRecordingStarted : CallNotificationCode.TeamsCallRecordingStopped);
                }
            }
        }

        /// <summary>
        /// When the refreshed info shows no active local recording and a recording id is given, the
        /// blob storage opened in StartLocalRecordingAsync is closed.
        /// </summary>
        internal async Task HandleLocalCallRecordingInfoUpdatedAsync(string callId, string recordingId)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                LocalCallRecordingInfo = _activeCall.LocalCallRecording.Info;

                if (!LocalCallRecordingInfo.IsLocalRecordingActive && !string.IsNullOrWhiteSpace(recordingId))
                {
                    await _recordingBlobManagementService.EndRecordingBlobStorageAsync(recordingId);
                }
            }
        }

        /// <summary>
        /// Does no call id check. Each chunk URL is handed to blob storage without awaiting, and
        /// blank URLs or ids are ignored.
        /// </summary>
        internal void HandleLocalCallRecordingBlobDataAvailable(string recordingBlobUrl, string recordingId)
        {
            if(!string.IsNullOrWhiteSpace(recordingBlobUrl) && !string.IsNullOrWhiteSpace(recordingId))
            {
                _ = _recordingBlobManagementService.StoreRecordingBlobAsync(recordingId, recordingBlobUrl);
            }
        }

        internal void HandleMediaStatsReportSampleUpdated(string callId)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                // Maps the SDK's outgoing video stats into the app's model list on each sample.
                OutgoingVideoMediaStats = _mapper.Map<List<OutgoingVideoMediaStats>>(_activeCall.OutgoingVideoMediaStats);
            }
        }

        internal void HandleMutedByOthers(string callId)
        {
            if (IsCallActive && _activeCall != null && _activeCall.Id == callId)
            {
                NotificationHelper.RaiseInfo(CallNotificationCode.MutedByOthers);
            }
        }

        /// <summary>
        /// Builds the four remote-control capabilities from tenant settings, each off when its
        /// setting is missing. Used both when the agent is created and when app configuration
        /// changes.
        /// </summary>
        private ParticipantControlOptions GetParticipantControlOptionsFromAppConfiguration()
        {
            var participantControlOptions = new ParticipantControlOptions.ParticipantControlOptionsBuilder()
                .SetCapability(ParticipantControlCapabilityType.MicrophoneControl, _appConfigurationService.EffectiveSettings?.RemoteParticipantMicrophoneControlEnabled?.EffectiveValue ?? false)
                .SetCapability(ParticipantControlCapabilityType.CameraControl, _appConfigurationService.EffectiveSettings?.RemoteParticipantCameraControlEnabled?.EffectiveValue ?? false)
                .SetCapability(ParticipantControlCapabilityType.RecordingControl, _appConfigurationService.EffectiveSettings?.RemoteParticipantRecordingControlEnabled?.EffectiveValue ?? false)
                .SetCapability(ParticipantControlCapabilityType.FlashlightControl, _appConfigurationService.EffectiveSettings?.RemoteParticipantFlashlightControlEnabled?.EffectiveValue ?? false)
                .Build();

            return participantControlOptions;
        }
    }
}
