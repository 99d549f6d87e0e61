using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using System;
using System.Linq;
using System.Threading.Tasks;
using static Selrodex.UnifiedClient.ViewModels.Models.CallNotificationCodeDM;
using ViewModel = Selrodex.UnifiedClient.ViewModels.Models.Call;

namespace Selrodex.UnifiedClient.ViewModels.Call
{
    //---------------------------------------------------------------------
    /// <summary>
    /// The <see cref="CallViewModel"/> class.
    /// </summary>
    public partial class CallViewModel : ViewModelBase<CallNotificationCodeDM>, ICallViewModel
    {
        /// <summary>
        /// The call service.
        /// </summary>
        private readonly ICallService _callService;

        private readonly IChatService _chatService;

        private readonly IKnowledgeCollectionService _knowledgeCollectionService;

        private readonly IIdaCaptionSuggestionService _idaCallSuggestionService;        

        /// <summary>
        /// The information about the call.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(HangupCallCommand))]
        [NotifyCanExecuteChangedFor(nameof(GotoCallChatCommand))]
        [NotifyCanExecuteChangedFor(nameof(ToggleMuteCommand))]
        [NotifyCanExecuteChangedFor(nameof(ToggleLocalScreenShareCommand))]
        [NotifyCanExecuteChangedFor(nameof(ToggleLocalVideoCommand))]
        private string callId = string.Empty;

        /// <summary>
        /// The call title
        /// </summary>
        [ObservableProperty]
        private string callTitle = string.Empty;

        /// <summary>
        /// The unique ID of the meeting (if applicable).
        /// </summary>
        [ObservableProperty]
        private string meetingId = string.Empty;
        
        /// <summary>
        /// The call state.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(HangupCallCommand))]
        [NotifyCanExecuteChangedFor(nameof(GotoCallChatCommand))]
        [NotifyCanExecuteChangedFor(nameof(ToggleMuteCommand))]
        [NotifyCanExecuteChangedFor(nameof(ToggleLocalScreenShareCommand))]
        [NotifyCanExecuteChangedFor(nameof(ToggleLocalVideoCommand))]
        private ViewModel.CallState callState;

        /// <summary>
        /// Whether this user's call is active.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(HangupCallCommand))]
        [NotifyCanExecuteChangedFor(nameof(GotoCallChatCommand))]
        [NotifyCanExecuteChangedFor(nameof(ToggleMuteCommand))]
        [NotifyCanExecuteChangedFor(nameof(ToggleLocalScreenShareCommand))]
        [NotifyCanExecuteChangedFor(nameof(ToggleLocalVideoCommand))]
        private bool isActive;

        /// <summary>
        /// The display name.
        /// </summary>
        [ObservableProperty]
        private string displayName = string.Empty;     

        /// <summary>
        /// Whether this user's call has video enabled.
        /// </summary>
        [ObservableProperty]
        private bool isLocalVideoStarted;

        /// <summary>
        /// Whether this user's audio is muted during this call.
        /// </summary>
        [ObservableProperty]
        private bool isMuted;

        /// <summary>
        /// Whether screen share is supported on the current platform.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(ToggleLocalScreenShareCommand))]
        private bool isScreenShareSupported;

        /// <summary>
        /// Whether this user's screenshare is active during this call.
        /// </summary>
        [ObservableProperty]
        private bool isScreenSharingOn;

        /// <summary>
        /// Whether the IDA call suggestion service is enabled and available.
        /// </summary>
        [ObservableProperty]
        private bool isIdaAvailable;

        [ObservableProperty]
        private bool isClosedCaptionsEnabled;

        [ObservableProperty]
        private bool isClosedCaptionsOn;

        [ObservableProperty]
        private bool showClosedCaptions;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(GotoCallChatCommand))]
        private ChatServiceState chatServiceState;

        /// <summary>
        /// The count of new messages on the call chat thread
        /// </summary>
        [ObservableProperty]
        private int newChatMessageCount;

        [ObservableProperty]
        private string knowledgeCollectionId = string.Empty;

        /// <summary>
        /// The total participant count including self.
        /// </summary>
        [ObservableProperty]
        private int totalParticipantCount;

        [ObservableProperty]
        private string gotoCallChatThreadId = string.Empty;
    
        /// <summary>
        /// Details of the meeting being used in this call.
        /// </summary>
        [ObservableProperty]
        private MeetingDM meeting;

        private readonly IMapper _mapper;
        //---------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="CallViewModel"/> class.
        /// </summary>
        /// <param name="callService">The call service.</param>
        public CallViewModel(ICallService callService, IChatService chatService, Services.IKnowledgeCollectionService knowledgeCollectionService, IIdaCaptionSuggestionService idaCallSuggestionService, IMapper mapper)
        {
            _callService = callService;
            _chatService = chatService;
            _knowledgeCollectionService = knowledgeCollectionService;
            _idaCallSuggestionService = idaCallSuggestionService;
            _mapper = mapper;

            this.Bind(vm => vm.IsActive, _callService, s => s.IsCallActive);
            this.Bind(vm => vm.DisplayName, _callService, s => s.DisplayName);
            _callService.RegisterPropertyChangedCallback(nameof(_callService.CallState), HandleCallStateChanged);
            _callService.RegisterPropertyChangedCallback(nameof(_callService.ClosedCaptionsInfo), HandleClosedCaptionsInfoChanged);
            _callService.RegisterPropertyChangedCallback(nameof(_callService.ActiveCallInfo), HandleActiveCallInfoChanged);           
            _callService.RegisterPropertyChangedCallback(nameof(_callService.LocalVideoStream), HandleLocalVideoStreamChanged);
            _callService.RegisterPropertyChangedCallback(nameof(_callService.RemoteParticipantInfos), HandleRemoteParticipantInfosChanged);
            _callService.NotificationRaised += HandleCallServiceNotifications;

            this.Bind(vm => vm.IsClosedCaptionsEnabled, _callService, s => s.IsClosedCaptionsEnabled);
            this.Bind(vm => vm.IsMuted, _callService, s => s.IsMuted);
            this.Bind(vm => vm.IsScreenShareSupported, _callService, s => s.IsScreenShareSupported);
            this.Bind(vm => vm.IsScreenSharingOn, _callService, s => s.IsScreenSharingOn);
            this.Bind(vm => vm.IsIdaAvailable, _idaCallSuggestionService, s => s.IsEnabled);
            this.Bind(vm => vm.TotalParticipantCount, _callService, s => s.TotalParticipantCount);

            this.Bind(vm => vm.ChatServiceState, _chatService, s => s.State);
            _chatService.RegisterPropertyChangedCallback(nameof(_chatService.ChatThreads), HandleChatThreadsChanged);
        }

        public bool IsContentFocused { get; set; } = false;

        //---------------------------------------------------------------------
        /// <summary>
        /// Hangs up on this call with the local call agent.
        /// </summary>
        /// <returns>The task which can be awaited.</returns>
        [RelayCommand(CanExecute = nameof(CanHangupCall))]
        public async Task HangupCallAsync()
        {
            await _callService.HangupCallAsync();

            return;
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Toggles the audio muting of the local microphone.
        /// </summary>
        /// <returns>The task which can be awaited.</returns>
        [RelayCommand(CanExecute = nameof(CanToggleMute))]
        public async Task ToggleMuteAsync()
        {
            if (IsMuted)
            {
                await _callService.UnmuteAsync();
            }
            else
            {
                await _callService.MuteAsync();
            }

            return;
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Toggles the screenshare (screen casting) for the local user.
        /// </summary>
        /// <returns>The task which can be awaited.</returns>
        [RelayCommand(CanExecute = nameof(CanToggleLocalScreenShare))]
        public async Task ToggleLocalScreenShareAsync()
        {
            if (IsScreenSharingOn)
            {
                await _callService.StopLocalScreenSharingAsync();
            }
            else
            {
                await _callService.StartLocalScreenSharingAsync();
            }

            return;
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Toggles the camera video for the local user.
        /// </summary>
        /// <returns>The task which can be awaited.</returns>
        [RelayCommand(CanExecute = nameof(CanToggleLocalVideo))]
        public async Task ToggleLocalVideoAsync()
        {
            if (IsLocalVideoStarted)
            {
                await _callService.StopLocalVideoStreamAsync();
            }
            else
            {
                await _callService.StartLocalVideoStreamAsync();
            }

            return;
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Goes to the call chat.
        /// </summary>
        /// <returns>The task which can be awaited.</returns>
        [RelayCommand(CanExecute = nameof(CanGotoCallChat))]
        public async Task GotoCallChatAsync()
        {
            GotoCallChatThreadId = await _chatService.StartCallChatAsync(string.Empty, true); //--> gets the call chat thread ID for the current call
            return;
        }

        public async Task<string> GetCurrentCallChatThreadIdAsync()
        {
            return await _chatService.GetCurrentCallChatThreadIdAsync(string.Empty);
        }

        #region Event Handlers
        /// <summary>
        /// Handles a call state change.
        /// </summary>
        private void HandleCallStateChanged()
        {
            CallState = _mapper.Map<Models.Call.CallState>(_callService.CallState);

            if (CallState == ViewModel.CallState.Disconnected)
            {
                IsContentFocused = false;
            }
           
            return;
        }

        private void HandleClosedCaptionsInfoChanged()
        {
            IsClosedCaptionsOn = _callService.ClosedCaptionsInfo.IsActive;
        }

        private async void HandleActiveCallInfoChanged()
        {            
            CallId = _callService.ActiveCallInfo.CallId;
            MeetingId = _callService.ActiveCallInfo.MeetingId;
            Meeting = _mapper.Map<MeetingDM>(_callService.ActiveCallInfo.Meeting);            
            KnowledgeCollectionId = (_callService.ActiveCallInfo.Context as Services.Models.KnowledgeCollection.KnowledgeCollectionContext)?.CollectionId ?? string.Empty;
            await UpdateCallTitleAsync(KnowledgeCollectionId);
            return;
        }

        /// <summary>
        /// Handles the event that the local video stream changes.
        /// </summary>
        private void HandleLocalVideoStreamChanged()
        {
            IsLocalVideoStarted = _callService.LocalVideoStream != null && _callService.LocalVideoStream.MediaStreamType == Services.Models.Call.MediaStreamType.Video;
        }

        /// <summary>
        /// Handles the remote participant infos changed.
        /// </summary>
        private void HandleRemoteParticipantInfosChanged()
        {
            UpdateChatBadge();
        }

        /// <summary>
        /// Handles the chat threads changed.
        /// </summary>
        private void HandleChatThreadsChanged()
        {
            UpdateChatBadge();
        }

        /// <summary>
        /// Handles notifications from the call service.
        /// </summary>
        /// <param name="args">The notification.</param>
        private void HandleCallServiceNotifications(NotificationArgs<Services.CallNotificationCode, object> args)
        {
            switch (args.Code)
            {
                case Services.CallNotificationCode.CallFeaturesDisabled:
                    NotificationHelper.RaiseError(CallFeaturesDisabled);
                    break;

                case Services.CallNotificationCode.CallFeaturesDisabledRetrying:
                    NotificationHelper.RaiseError(CallFeaturesDisabledRetrying);
                    break;

                case Services.CallNotificationCode.CallFeaturesEnabled:
                    NotificationHelper.RaiseSuccess(CallFeaturesRestored);
                    break;

                case Services.CallNotificationCode.OpenCallChat:
                    NotificationHelper.RaiseNormal(OpenChatInCallFromNotification);
                    break;

                case Services.CallNotificationCode.UserFacingDiagnostic:
                    NotificationHelper.RaiseError(UserFacingDiagnostic, args.Message, args.Payload);
                    break;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates the unread chat badge.
        /// </summary>
        private void UpdateChatBadge()
        {
            if (_callService.IsCallActive)
            {
                var meetingCallId = _callService.ActiveCallInfo.MeetingId;

                if (!string.IsNullOrEmpty(meetingCallId))
                {
                    NewChatMessageCount = _chatService.ChatThreads.Find(ct =>
                    {
                        return ct.GroupId == meetingCallId;
                    })?.NewMessageCount ?? 0;
                }
                else
                {
                    var acsIds = _callService.RemoteParticipantInfos.Select(a => a.UserId).ToList();
                    acsIds.Add(_callService.UserId);

                    NewChatMessageCount = _chatService.ChatThreads.Find(ct =>
                    {
                        return ct.ParticipantsMatch(acsIds);
                    })?.NewMessageCount ?? 0;
                }
            }
            else
            {
                NewChatMessageCount = 0;
            }
        }

        private async Task UpdateCallTitleAsync(string id)
        {
            var collection = await _knowledgeCollectionService.GetKnowledgeCollectionAsync(id);
            CallTitle = collection != null ? collection.Name : string.Empty;            
        }
        #endregion

        #region Commands
        /// <summary>
        /// Checks whether a call operation can be performed.
        /// </summary>
        /// <returns><see langword="true"/> if the operation can be calls; otherwise, <see langword="false"/>.</returns>
        private bool CanPerformCallOperation()
        {
            return IsActive && CallState != ViewModel.CallState.Disconnected && !string.IsNullOrEmpty(CallId);
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Checks whether the hangup command can be executed.
        /// </summary>
        /// <returns><see langword="true"/> if the command can be executed; <see langword="false"/> otherwise.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "XAML bindings")]
        private bool CanHangupCall()
        {
            return CanPerformCallOperation();
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Checks whether the mute command can be executed.
        /// </summary>
        /// <returns><see langword="true"/> if the command can be executed; <see langword="false"/> otherwise.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "XAML bindings")]
        private bool CanToggleMute()
        {
            return CanPerformCallOperation();
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Checks whether the command to toggle screeshare can be executed.
        /// </summary>
        /// <returns><see langword="true"/> if the command can be executed; <see langword="false"/> otherwise.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "XAML bindings")]
        private bool CanToggleLocalScreenShare()
        {
            return IsScreenShareSupported && CanPerformCallOperation();
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Checks whether the toggle local video command can be executed.
        /// </summary>
        /// <returns><see langword="true"/> if the command can be executed; <see langword="false"/> otherwise.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "XAML bindings")]
        private bool CanToggleLocalVideo()
        {
            return CanPerformCallOperation();
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Checks whether the go to call chat command can be executed.
        /// </summary>
        /// <returns><see langword="true"/> if the command can be executed; <see langword="false"/> otherwise.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "XAML bindings")]
        private bool CanGotoCallChat()
        {
            return CanPerformCallOperation() && !GotoCallChatCommand.IsRunning && ChatServiceState == ChatServiceState.Ready;
        }
        #endregion
    }
}
