using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AutoMapper;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Services.Models.Meetings;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.UserSettings;
using Selrodex.UnifiedClient.PlatformInterfaces.Models.PushNotification;
using SetMeetingParameters = Selrodex.UnifiedClient.ViewModels.Models.Call.SetMeetingParameters;
using JoinGroupCallParameters = Selrodex.UnifiedClient.ViewModels.Models.Call.JoinGroupCallParameters;

namespace Selrodex.UnifiedClient.ViewModels.Call
{
    public partial class JoinMeetingViewModel : ViewModelBase<JoinMeetingNotificationCodeDM>, IJoinMeetingViewModel
    {
        private const string DefaultMicMutedStateKey = "DefaultMicMutedState";

        private const string DefaultVideoEnabledStateKey = "DefaultVideoEnabledState";

        private readonly ICallService _callService;

        private readonly IMapper _mapper;

        private readonly IKnowledgeCollectionService _knowledgeCollectionService;

        private readonly IMeetingService _meetingService;

        private readonly IAuthService _authService;

        private readonly IUserSettingsService _userSettingsService;

        private readonly IAppConfigurationService _appConfigurationService;


        private RegistrationState _registrationState;

        public JoinMeetingViewModel(ICallService callService,
            IMapper mapper,
            IKnowledgeCollectionService knowledgeCollectionService,
            IMeetingService meetingService,
            IAuthService authService,
            IUserSettingsService userSettingsService,
            IAppConfigurationService appConfigurationService)
        {
            _callService = callService;
            _mapper = mapper;
            _knowledgeCollectionService = knowledgeCollectionService;
            _meetingService = meetingService;
            _authService = authService;
            _userSettingsService = userSettingsService;
            _appConfigurationService = appConfigurationService;

            //We need to subscribe to registration state changes to set the global command state.
            _callService.RegisterPropertyChangedCallback(nameof(_callService.RegistrationState), HandleRegistrationStateChanged);

            _callService.RegisterPropertyChangedCallback(nameof(_callService.IsCallActive), NotifyCommandsCanExecuteChanged);

            _callService.RegisterPropertyChangedCallback(nameof(_callService.IsIncomingActive), NotifyCommandsCanExecuteChanged);

            _callService.RegisterPropertyChangedCallback(nameof(_callService.IsCallActive), HandleIsCallActiveChanged);


            _callService.RegisterPropertyChangedCallback(nameof(_callService.ActiveCallInfo), HandleIsCallInfoChanged);
    


            _knowledgeCollectionService.NotificationRaised += HandleKnowledgeCollectionServiceNotificationRaised;

            _callService.NotificationRaised += HandleCallServiceNotificationRaised;
        }

        #region Properties

        [ObservableProperty]
        private bool isJoinedMeeting;

        [ObservableProperty]
        private MeetingDM meeting;

        [ObservableProperty]
        private string teamsMeetingLink;

        [ObservableProperty]
        private string collectionId = string.Empty;

        [ObservableProperty]
        private string calendarEventTopic = string.Empty;

        #endregion

        #region Commands

        /// <summary>
        /// Sets the current meeting.
        /// </summary>
        [RelayCommand]
        public async Task SetMeetingAsync(SetMeetingParameters parameters)
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                Reset();

                var meeting = await _meetingService.GetMeetingAsync(parameters.MeetingId);

                if (meeting != null)
                {
                    if (_appConfigurationService.EffectiveSettings?.MeetingInviteOnly?.EffectiveValue == true)
                    {
                        //A user can join if they are the owner or an invited participant
                        if (meeting.OwnerId != _authService.User?.UserId &&
                            meeting.Participants?.OfType<UserParticipant>().Any(user => user.UserId == _authService.User?.UserId) != true)
                        {
                            NotificationHelper.RaiseError(JoinMeetingNotificationCodeDM.MeetingInviteOnly);
                            return;
                        }
                    }

                    Meeting = _mapper.Map<MeetingDM>(meeting);

                    //Attempt to get a collection 
                    var collection = await _knowledgeCollectionService.GetKnowledgeCollectionForItem(KnowledgeItemType.Meeting, parameters.MeetingId);

                    CollectionId = collection?.Id;

                    CalendarEventTopic = parameters.CalendarEventTopic;

                    NotificationHelper.RaiseSuccess(JoinMeetingNotificationCodeDM.MeetingSet);
                }
                else
                {
                    NotificationHelper.RaiseError(JoinMeetingNotificationCodeDM.MeetingNotFound);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Sets the current meeting via a Teams link.
        /// </summary>
        [RelayCommand]
        public async Task SetTeamsMeetingAsync(SetTeamsMeetingParameters parameters)
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                Reset();

                TeamsMeetingLink = parameters.TeamsMeetingLink;

                var meetingId = MeetingKnowledgeItem.CreateMeetingIdForTeamsMeeting(parameters.TeamsMeetingLink);

                //Attempt to get a collection
                var collection = await _knowledgeCollectionService.GetKnowledgeCollectionForItem(KnowledgeItemType.Meeting, meetingId);

                CollectionId = collection?.Id;

                CalendarEventTopic = parameters.CalendarEventTopic;

                NotificationHelper.RaiseSuccess(JoinMeetingNotificationCodeDM.MeetingSet);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Join the meeting set by "Set".
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanJoinMeeting))]
        public async Task JoinMeetingAsync(JoinMeetingParameters parameters)
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                if (await _meetingService.JoinMeetingAsync(parameters.Meeting.Id))
                {
                    KnowledgeCollectionContext? collectionContext = null;
                    if (!parameters.Meeting.Private)
                    {
                        //If it is a private meeting, do not include a collection
                        collectionContext = await GetCollectionForMeetingAsync(parameters.Meeting.Id, false, GetDefaultCollectionName(parameters.Meeting.Topic, parameters.CalendarEventTopic));
                    }

                    var isJoinedMeeting = await _callService.JoinMeetingAsync(_mapper.Map<MeetingDM, Meeting>(parameters.Meeting), parameters.WithVideo, parameters.Muted, collectionContext);
                    IsJoinedMeeting = isJoinedMeeting;

                    await _userSettingsService.SetAsync(DefaultMicMutedStateKey, parameters.Muted);
                    await _userSettingsService.SetAsync(DefaultVideoEnabledStateKey, parameters.WithVideo);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Join the meeting set by "Set" via Teams.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanJoinTeamsMeeting))]
        public async Task JoinTeamsMeetingAsync(JoinTeamsMeetingParameters parameters)
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                var meetingId = MeetingKnowledgeItem.CreateMeetingIdForTeamsMeeting(parameters.TeamsMeetingLink);

                var collectionContext = await GetCollectionForMeetingAsync(meetingId, true, GetDefaultCollectionName(null, parameters.CalendarEventTopic));

                IsJoinedMeeting = await _callService.JoinTeamsMeetingAsync(parameters.TeamsMeetingLink, parameters.CalendarEventTopic, parameters.WithVideo, parameters.Muted, collectionContext);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Cancel.
        /// </summary>
        [RelayCommand]
        public async Task CancelAsync()
        {
            Reset();

            //Logout if the user is a guest
            if (_authService.User?.IsGuest == true)
            {
                await _authService.LogoutAsync();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the default video enabled state.
        /// </summary>
        public async Task<bool> GetDefaultVideoEnabledStateAsync()
        {
            return await _userSettingsService.GetAsync(DefaultVideoEnabledStateKey, false);
        }

        /// <summary>
        /// Gets the default muted state.
        /// </summary>
        public async Task<bool> GetDefaultMicMutedStateAsync()
        {
            return await _userSettingsService.GetAsync(DefaultMicMutedStateKey, false);
        }

        /// <summary>
        /// Gets a meeting ID from a link.
        /// </summary>
        public string GetMeetingId(string meetingLink)
        {
            return _meetingService.ParseIdFromMeetingLink(meetingLink);
        }

        /// <summary>
        /// Creates a collection name from the topic.
        /// </summary>
        private static string? CreateCollectionNameFromTopic(string topic)
        {
            if (string.IsNullOrEmpty(topic) || topic.Equals("Onsight NOW Meeting", StringComparison.InvariantCultureIgnoreCase))
            {
                return null;
            }

            return topic;
        }

        /// <summary>
        /// Gets the default collection name for a meeting join.
        /// </summary>
        public string? GetDefaultCollectionName(string? meetingTopic, string? calendarEventTopic)
        {
            return CreateCollectionNameFromTopic(meetingTopic ?? "") ?? CreateCollectionNameFromTopic(calendarEventTopic ?? "");
        }

        /// <summary>
        /// Gets a collection context that can be used to join a meeting.
        /// </summary>
        /// <param name="meetingId">The meeting Id.</param>
        /// <param name="isTeamsMeeting">Boolean. True if this is a Teams meeting.</param>
        /// <param name="newCollectionName">The name of the new collection if one is created.</param>
        /// <returns>Collection context to pass to the call service.</returns>
        private async Task<KnowledgeCollectionContext?> GetCollectionForMeetingAsync(string meetingId, bool isTeamsMeeting, string? newCollectionName)
        {
            var collection = await _knowledgeCollectionService.GetOrCreateCollectionForMeetingAsync(meetingId, isTeamsMeeting, newCollectionName);

            return collection != null ? new KnowledgeCollectionContext(collection.Id) : null;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Join the group call set by "Set".
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanJoinCall))]
        public async Task JoinGroupCallAsync(JoinGroupCallParameters parameters)
        {
            IsJoinedMeeting = await _callService.JoinGroupCallAsync(parameters.GroupId, parameters.GroupTopic, parameters.WithVideo, parameters.Muted, null);
        }

        /// <summary>
        /// Called when platform services registration state changes.
        /// </summary>
        private void HandleRegistrationStateChanged()
        {
            _registrationState = _mapper.Map<RegistrationState>(_callService.RegistrationState);
            NotifyCommandsCanExecuteChanged();
        }

        /// <summary>
        /// Notify relay commands in this class that CanExecute has changed.
        /// </summary>
        private void NotifyCommandsCanExecuteChanged()
        {
            JoinMeetingCommand.NotifyCanExecuteChanged();

            JoinTeamsMeetingCommand.NotifyCanExecuteChanged();

            JoinGroupCallCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// If the call ends, clear out the "IsJoinedMeeting" property.
        /// </summary>
        private void HandleIsCallActiveChanged()
        {
            IsJoinedMeeting = IsJoinedMeeting && _callService.IsCallActive;

        }

        /// <summary>
        /// If the call service has information about a meeting, set IsJoinedMeeting to true.
        /// </summary>
        private void HandleIsCallInfoChanged()
        {
            if(!string.IsNullOrEmpty(_callService.ActiveCallInfo.MeetingId) && !IsJoinedMeeting)
            {
                Meeting = _mapper.Map<MeetingDM>(_callService.ActiveCallInfo.Meeting);
                IsJoinedMeeting = true;
            }
        }

        private void HandleKnowledgeCollectionServiceNotificationRaised(NotificationArgs<KnowledgeCollectionNotificationCode, object> args)
        {
            switch (args.Code)
            {
                case KnowledgeCollectionNotificationCode.AddedToCollection:
                    //Keep track of the collection association so that when the join call starts, we can associate the media with the correct collection    
                    if(args.Payload is KCItemResult kcItemResult &&
                        kcItemResult.ItemType == KnowledgeItemType.Meeting &&
                        kcItemResult.Item != null)
                    {
                        //Is the collection ID for this meeting?
                        if (kcItemResult.ItemReferenceId == Meeting?.Id ||
                            (TeamsMeetingLink != null && kcItemResult.ItemReferenceId == MeetingKnowledgeItem.CreateMeetingIdForTeamsMeeting(TeamsMeetingLink)))
                        {
                            CollectionId = kcItemResult.CollectionId;
                        }
                    }  
                    break;
            }
        }

        private async void HandleCallServiceNotificationRaised(NotificationArgs<CallNotificationCode, object> args)
        {
            switch (args.Code)
            {
                case CallNotificationCode.UseCase:

                    //The call service can notify the view model that a meeting should be joined by raising the UseCase notification.
                    if(args.Payload is MeetingPushNotificationContext meetingUseCasePayload)
                    {
                        await SetMeetingCommand.ExecuteAsync(new SetMeetingParameters(meetingUseCasePayload.MeetingId, null));
                    }

                    break;
            }
        }

        /// <summary>
        /// Resets the state of this window, such as if the user presses the cancel button or closes the window.
        /// </summary>
        private void Reset()
        {
            Meeting = null;
            TeamsMeetingLink = null;
            CollectionId = null;
            CalendarEventTopic = null;
        }

        /// <summary>
        /// Returns false if a call is already active or there is an incoming call active.  We do not want to let the user join a meeting if the app is already engaged in a call.
        /// </summary>
        /// <returns>True if the user can initiate a call.</returns>
        private bool CanJoinCall()
        {
            return _registrationState == RegistrationState.Registered &&
                   _callService.IsCallActive == false &&
                   _callService.IsIncomingActive == false;
        }

        /// <summary>
        /// Returns false if a call is already active or there is an incoming call active.  We do not want to let the user join a meeting if the app is already engaged in a call.
        /// </summary>
        /// <returns>True if the user can initiate a call.</returns>
        private bool CanJoinTeamsMeeting(JoinTeamsMeetingParameters _)
        {
            return CanJoinCall();
        }

        /// <summary>
        /// Returns false if a call is already active or there is an incoming call active.  We do not want to let the user join a meeting if the app is already engaged in a call.
        /// </summary>
        /// <returns>True if the user can initiate a call.</returns>
        private bool CanJoinMeeting(JoinMeetingParameters _)
        {
            return CanJoinCall();
        }
    }
    #endregion
}
