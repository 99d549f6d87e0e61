/*
 * Holds CallService's observable call state. Each field marked [ObservableProperty] becomes a
 * public PascalCase property that raises change notifications through the CommunityToolkit.Mvvm
 * source generator. The record-typed properties start from shared static Empty* instances. The
 * main CallService file copies values from the active call into these properties as the call
 * reports changes, and puts them back to the Empty* instances or empty lists when the call is
 * cleaned up. A change of CallState is also broadcast as a CallMessage through the messenger.
 */
using Selrodex.CommunicationsApi.ACS.RazorLib;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.Call;
using CallState = Selrodex.UnifiedClient.Services.Models.Call.CallState;
using RecordingRequestState = Selrodex.UnifiedClient.Services.Models.Call.RecordingRequestState;
using LocalRecordingParticipantInfo = Selrodex.UnifiedClient.Services.Models.Call.LocalRecordingParticipantInfo;
using OutgoingVideoMediaStats = Selrodex.UnifiedClient.Services.Models.Call.OutgoingVideoMediaStats;
using ParticipantControlCapabilities = Selrodex.UnifiedClient.Services.Models.Call.ParticipantControlCapabilities;
using ParticipantControlEnabledState = Selrodex.UnifiedClient.Services.Models.Call.ParticipantControlEnabledState;
using SpotlightedParticipant = Selrodex.UnifiedClient.Services.Models.Call.SpotlightedParticipant;

namespace Selrodex.UnifiedClient.Services
{
	public partial class CallService
    {
        /// <summary>
        /// Shared "no call" values. They serve as initial values and are assigned again by the
        /// cleanup methods, so bound views fall back to these defaults instead of null.
        /// </summary>
        private static readonly CallInfo EmptyCallInfo = new(string.Empty, null, false, string.Empty, null, string.Empty);
        private static readonly CallRecordingInfo EmptyCallRecordingInfo = new(false, false, false, false, false, false, RecordingRequestState.Idle);
        private static readonly ClosedCaptionsInfo EmptyClosedCaptionsInfo = new(string.Empty, string.Empty, string.Empty, false, false, new List<string>(), new List<string>());
        private static readonly CustomClosedCaptionsInfo EmptyCustomClosedCaptionsInfo = new(false, false, false, string.Empty, new List<string>());
        private static readonly IncomingCallInfo EmptyIncomingCallInfo = new(string.Empty, string.Empty, string.Empty, null);
        private static readonly LocalCallRecordingInfo EmptyLocalCallRecordingInfo = new(false, false, false, false, RecordingRequestState.Idle, string.Empty);
        private static readonly LocalVideoStreamInfo EmptyLocalVideoStreamInfo = new(false, false);

        /// <summary>
        /// Built by InitializeActiveCall. It carries the call id, the optional meeting, the topic
        /// and the caller-supplied context that recording and SetContextForIncomingCall read.
        /// </summary>
        [ObservableProperty]
        private CallInfo activeCallInfo = EmptyCallInfo;

        [ObservableProperty]
        private CallRecordingInfo callRecordingInfo = EmptyCallRecordingInfo;

        [ObservableProperty]
        private CallState callState;

        /// <summary>
        /// The list properties below start empty. On cleanup they are cleared in place, and because
        /// the reference does not change, PropertyChanged is raised by hand there.
        /// </summary>
        [ObservableProperty]
        private List<ParticipantControlEnabledState> cameraEnabledStates = [];

        /// <summary>
        /// Set to true only at the end of InitializeActiveCallInternal and back to false in
        /// cleanup. Nearly every command and callback in the service checks it first.
        /// </summary>
        [ObservableProperty]
        private bool isCallActive;

        [ObservableProperty]
        private bool isCallTranscriptionOn;

        [ObservableProperty]
        private bool isCustomClosedCaptionsFeatureEnabled;

        [ObservableProperty]
        private bool isGroupCall;

        [ObservableProperty]
        private bool isProcessingPushNotification;

        [ObservableProperty]
        private bool isIncomingActive;

        /// <summary>
        /// Becomes true when the recording blob object store reports its database was created.
        /// Local recording start requests are auto-rejected while it is false.
        /// </summary>
        [ObservableProperty]
        private bool isLocalRecordingAvailable;

        [ObservableProperty]
        private bool isMuted;

        [ObservableProperty]
        private bool isScreenShareSupported;

        [ObservableProperty]
        private bool isScreenSharingOn;

        [ObservableProperty]
        private bool isTeamsMeeting;

        [ObservableProperty]
        private bool isClosedCaptionsEnabled;

        [ObservableProperty]
        private bool isSpotlightImageInCallRecordingEnabled;

        [ObservableProperty]
        private bool isParticipantsListFeatureEnabled;

        [ObservableProperty]
        private ClosedCaptionsInfo closedCaptionsInfo = EmptyClosedCaptionsInfo;

        [ObservableProperty]
        private CustomClosedCaptionsInfo customClosedCaptionsInfo = EmptyCustomClosedCaptionsInfo;

        [ObservableProperty]
        private string displayName = string.Empty;

        [ObservableProperty]
        private List<string> dominantSpeakers = [];

        [ObservableProperty]
        private List<ParticipantControlEnabledState> flashlightEnabledStates = [];

        [ObservableProperty]
        private IncomingCallInfo incomingCallInfo = EmptyIncomingCallInfo;

        /// <summary>
        /// Null until the call's spoken language is agreed, either from the meeting, from this
        /// user's setting, from the shared call map or after the 10 second fallback. Transcription
        /// and caption subscription wait for a non-null value.
        /// </summary>
        [ObservableProperty]
		private string? systemCallLanguage;

        [ObservableProperty]
        private LocalCallRecordingInfo localCallRecordingInfo = EmptyLocalCallRecordingInfo;

        [ObservableProperty]
        private List<LocalRecordingParticipantInfo> localRecordingParticipants = [];

        [ObservableProperty]
        private IVideoStream? localVideoStream;

        [ObservableProperty]
        private LocalVideoStreamInfo localVideoStreamInfo = EmptyLocalVideoStreamInfo;

        [ObservableProperty]
        private IVideoStream? localScreenShareVideoStream;

        [ObservableProperty]
        private List<ParticipantControlEnabledState> microphoneEnabledStates = [];

        [ObservableProperty]
        private List<OutgoingVideoMediaStats> outgoingVideoMediaStats = [];

        [ObservableProperty]
        private List<ParticipantControlCapabilities> participantControlCapabilities = [];

        /// <summary>
        /// Advanced by RegisterAsync and UnregisterAsync through Registering/Registered and
        /// Unregistering/Unregistered. The call commands require Registered.
        /// </summary>
        [ObservableProperty]
        private RegistrationState registrationState;

        [ObservableProperty]
        private List<RemoteParticipantInfo> remoteParticipantInfos = [];

        [ObservableProperty]
        private string userId = string.Empty;

        [ObservableProperty]
        private List<SpotlightedParticipant> spotlightedParticipants = [];

        [ObservableProperty]
        private int totalParticipantCount;

        /// <summary>
        /// Null whenever there is no active call.
        /// </summary>
        public IDataChannel? ActiveCallDataChannel => _activeCall?.DataChannel;

        /// <summary>
        /// Raised from HandleClosedCaptionsReceived, and only for the active call's id.
        /// </summary>
        public event EventHandler<ClosedCaptionsReceivedEventArgs>? ClosedCaptionsReceived;

        /// <summary>
        /// The generated setter calls this hook only when the new state differs from the old one,
        /// so each transition is broadcast once.
        /// </summary>
        partial void OnCallStateChanged(CallState value)
        {
            MessengerService.Send(new CallMessage(CallMessageType.StateChanged, value, null, null));
        }

        private readonly record struct LocalCallRecordingContext(string CollectionId = "", string ServerCallId = "");
    }
}
