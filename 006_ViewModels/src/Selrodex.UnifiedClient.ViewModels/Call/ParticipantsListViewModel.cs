/*
 * Keeps the participant list, meeting details and participant commands for the current call in
 * step with several services. The constructor registers property-changed callbacks on the call,
 * spotlight-image, configuration and annotation services. Most participant-related changes rebuild
 * ParticipantList: the local participant comes first, then remote participants sorted by display
 * name. Annotation colours are then applied to the rebuilt entries, and every command's
 * can-execute state is re-evaluated. Each command forwards to the call or spotlight service and is
 * gated by CanPerformCallOperation plus per-command checks against ParticipantList and the
 * camera-control state.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.AppConfiguration;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Services.Models.Contacts;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using System.Drawing;

namespace Selrodex.UnifiedClient.ViewModels.Call
{
    public partial class ParticipantsListViewModel : ViewModelBase, IParticipantsListViewModel
    {
        private readonly ICallService _callService;
        private readonly IContactsServiceSingleton _contactsService;
        private readonly IImageService _imageService;
        private readonly IAppConfigurationService _appConfigurationService;
        private readonly IAuthService _authorizationService;
        private readonly ISpotlightImageService _spotlightImageService;
        private readonly IAnnotationService _annotationService;
        private readonly IMapper _mapper;

        /// <summary>
        /// Both parts must hold: a MeetingId with no mapped Meeting, or a Meeting with an empty
        /// MeetingId, is not a meeting.
        /// </summary>
        public bool IsMeeting => !string.IsNullOrEmpty(MeetingId) && Meeting != null;

        /// <summary>
        /// Derived on read from Meeting, so it is empty until HandleActiveCallInfoChanged maps a
        /// meeting.
        /// </summary>
        public string MeetingUrl => Meeting == null ? string.Empty : Meeting.JoinUrl;

        /// <summary>
        /// HandleParticipantsChanged replaces this list with a new one, so the generated setter
        /// raises the change. Annotation updates and the disconnect path change it in place
        /// instead.
        /// </summary>
        [ObservableProperty]
        private List<ParticipantInfo> _participantList = new();

        [ObservableProperty]
        private MeetingDM? _meeting;

        [ObservableProperty]
        private string _meetingId = string.Empty;

        [ObservableProperty]
        private bool _canShareMeetingInvite;

        public ParticipantsListViewModel(
            ICallService callService,
            IContactsServiceSingleton contactsService,
            IImageService imageService,
            IAppConfigurationService appConfigurationService,
            IAuthService authService,
            ISpotlightImageService spotlightImageService,
            IAnnotationService annotationService,
            IMapper mapper)
        {
            _callService = callService;
            _contactsService = contactsService;
            _imageService = imageService;
            _appConfigurationService = appConfigurationService;
            _authorizationService = authService;
            _spotlightImageService = spotlightImageService;
            _annotationService = annotationService;
            _mapper = mapper;


            // Update the ParticipantList when the service view model tells us that something has changed.
            _callService.RegisterPropertyChangedCallback(nameof(_callService.CallState), HandleCallStateChanged);
            _callService.RegisterPropertyChangedCallback(nameof(_callService.ActiveCallInfo), HandleActiveCallInfoChanged);
            _callService.RegisterPropertyChangedCallback(nameof(_callService.DisplayName), HandleParticipantsChanged);
            _callService.RegisterPropertyChangedCallback(nameof(_callService.IsMuted), HandleParticipantsChanged);
            _callService.RegisterPropertyChangedCallback(nameof(_callService.LocalVideoStream), HandleParticipantsChanged);
            _callService.RegisterPropertyChangedCallback(nameof(_callService.LocalScreenShareVideoStream), HandleParticipantsChanged);
            _callService.RegisterPropertyChangedCallback(nameof(_callService.RemoteParticipantInfos), HandleParticipantsChanged);
            _callService.RegisterPropertyChangedCallback(nameof(_callService.SpotlightedParticipants), HandleParticipantsChanged);
            // Camera-enabled states and control capabilities only feed the CanExecute checks, so
            // these two refresh commands without rebuilding the list.
            _callService.RegisterPropertyChangedCallback(nameof(_callService.CameraEnabledStates), CommandsNotifyCanExecuteChanged);
            _callService.RegisterPropertyChangedCallback(nameof(_callService.ParticipantControlCapabilities), CommandsNotifyCanExecuteChanged);
            _spotlightImageService.RegisterPropertyChangedCallback(nameof(_spotlightImageService.SpotlightedImages), HandleParticipantsChanged);
            // The invite-only setting affects CanShareMeetingInvite, so a settings change
            // recomputes it.
            _appConfigurationService.RegisterPropertyChangedCallback(nameof(_appConfigurationService.EffectiveSettings), UpdateCanShareMeetingInvite);
            _annotationService.RegisterPropertyChangedCallback(nameof(_annotationService.Sets), HandleAnnotationServiceSetsChanged);
        }

        /// <summary>
        /// Checked in order: an image spotlight is stopped first; otherwise a participant already
        /// in SpotlightedParticipants is un-spotlighted, and anyone else is spotlighted. Each
        /// branch picks the local or remote call by comparing userId with the call service's own
        /// UserId. A userId not in ParticipantList does nothing.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanPerformCallOperation))]
        public async Task ToggleSpotlightAsync(string userId)
        {
            var participant = ParticipantList.FirstOrDefault(pi => pi.AcsUserId == userId);
            if (participant != null)
            {
                if (participant.IsSpotlightImage)
                {
                    await _spotlightImageService.StopImageSpotlightAsync(participant.SpotlightImageId, true);
                }
                else if (_callService.SpotlightedParticipants.Any(x => x.Id == userId))
                {
                    if (userId == _callService.UserId)
                    {
                        await _callService.StopLocalSpotlightAsync();
                    }
                    else
                    {
                        await _callService.StopRemoteSpotlightAsync(userId);
                    }
                }
                else
                {
                    if (userId == _callService.UserId)
                    {
                        await _callService.StartLocalSpotlightAsync();
                    }
                    else
                    {
                        await _callService.StartRemoteSpotlightAsync(userId);
                    }
                }
            }
        }

        /// <summary>
        /// Enabled only while ParticipantList holds a local entry without video, so it waits for
        /// the list to be built.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanEnableCamera))]
        public async Task EnableCameraAsync()
        {
            await _callService.StartLocalVideoStreamAsync();
        }

        [RelayCommand(CanExecute = nameof(CanDisableCamera))]
        public async Task DisableCameraAsync()
        {
            await _callService.StopLocalVideoStreamAsync();
        }

        /// <summary>
        /// The userId is the command parameter, and it is also passed to
        /// CanEnableRemoteParticipantCamera.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanEnableRemoteParticipantCamera))]
        public async Task EnableRemoteParticipantCameraAsync(string userId)
        {
            await _callService.EnableRemoteParticipantCameraAsync(userId);
        }

        [RelayCommand(CanExecute = nameof(CanDisableRemoteParticipantCamera))]
        public async Task DisableRemoteParticipantCameraAsync(string userId)
        {
            await _callService.DisableRemoteParticipantCameraAsync(userId);
        }

        /// <summary>
        /// Rebuilt from scratch on each change. For example, remotes "Zoe" and "Ann" with the local
        /// user give [local, Ann, Zoe]. The initializers leave AnnotationColor unset, so the
        /// annotation pass must follow the assignment. Commands are refreshed last because their
        /// checks read the new list.
        /// </summary>
        private void HandleParticipantsChanged()
        {
            var remoteParticipantInfos = MapRemoteParticipantInfos();
            var localParticipantInfo = MapLocalParticipantInfo();

            List<ParticipantInfo> newParticipantList = new List<ParticipantInfo>();
            newParticipantList.Add(localParticipantInfo);
            newParticipantList.AddRange(remoteParticipantInfos.OrderBy(p => p.DisplayName));
            ParticipantList = newParticipantList;
            HandleAnnotationServiceSetsChanged();
            CommandsNotifyCanExecuteChanged(); // notify too in case some conditions that were changed affect whether the command can execute, for example spotlighting has changed, and the loop starts showing the star for the spotlight on this page AS you are spotlighted.
        }

        /// <summary>
        /// Entries are mutated in place and the list reference is unchanged, so no notification
        /// would fire on its own. One is raised manually, and only if at least one colour actually
        /// changed.
        /// </summary>
        private void HandleAnnotationServiceSetsChanged()
        {
            bool bPLChanged = false;

            foreach (var participantInfo in ParticipantList)
            {
                Color c = GetAnnotationColorForUser(participantInfo.AcsUserId);
                if (c != participantInfo.AnnotationColor)
                {
                    participantInfo.AnnotationColor = c;
                    bPLChanged = true;
                }
            }

            if (bPLChanged)
            {
                OnPropertyChanged(nameof(ParticipantList));
            }
        }

        /// <summary>
        /// The first annotation set in enumeration order in which the user has at least one item
        /// wins, and the colour of that user's first item is used. A user entry with an empty Items
        /// list is skipped. Color.Empty is returned when no set has items for the user.
        /// </summary>
        private Color GetAnnotationColorForUser(string userid)
        {
            foreach (var annotationset in _annotationService.Sets)
            {
                var annoationitems = annotationset.Users.FirstOrDefault(u => u.AcsUserId == userid)?.Items;
                if (annoationitems != null && annoationitems.Count > 0)
                {
                    return annoationitems[0].Color;
                }
            }

            return Color.Empty;// indicate no color used
        }

        /// <summary>
        /// On disconnect the current list is emptied in place and nothing is rebuilt. Any other
        /// call state rebuilds the list, because the local entry's State is mapped from CallState.
        /// </summary>
        private void HandleCallStateChanged()
        {
            if (_callService.CallState == Services.Models.Call.CallState.Disconnected)
            {
                ParticipantList.Clear();
                return;
            }

            HandleParticipantsChanged();
        }

        /// <summary>
        /// Meeting must be assigned before UpdateCanShareMeetingInvite runs, since that method
        /// reads Meeting.
        /// </summary>
        private void HandleActiveCallInfoChanged()
        {
            MeetingId = _callService.ActiveCallInfo.MeetingId;
            Meeting = _mapper.Map<MeetingDM>(_callService.ActiveCallInfo.Meeting);

            UpdateCanShareMeetingInvite();
        }

        /// <summary>
        /// For each remote participant, this looks up a contact by user id to fill in the name and
        /// picture, and checks for a spotlighted image owned by that user.
        /// </summary>
        private List<ParticipantInfo> MapRemoteParticipantInfos()
        {
            var participants = new List<ParticipantInfo>();

            // Avoiding linq for functional and performance reasons.
            foreach (var serviceRemoteParticipant in _callService.RemoteParticipantInfos)
            {
                var contact = GetContactFromServiceParticipant(serviceRemoteParticipant);
                var displayName = GetDisplayName(serviceRemoteParticipant, contact);
                string profilePicture = GetProfilePicture(contact);
                string? spotlightId = _spotlightImageService.SpotlightedImages.FirstOrDefault(si => si.UserId == serviceRemoteParticipant.UserId)?.SpotlightId;
                bool isSpotlightImage = !string.IsNullOrEmpty(spotlightId);


                var participantInfo = new ParticipantInfo
                {
                    AcsUserId = serviceRemoteParticipant.UserId,
                    DisplayName = displayName,
                    IsMuted = serviceRemoteParticipant.IsMuted,
                    IsGuest = false,
                    IsLocal = false,
                    SpotlightImageId = spotlightId ?? string.Empty,
                    State = _mapper.Map<Models.Call.ParticipantState>(serviceRemoteParticipant.State),
                    HasVideo = !isSpotlightImage && serviceRemoteParticipant.RemoteVideoStreamInfos.Where(x => x.IsAvailable && x.VideoStream.MediaStreamType != Services.Models.Call.MediaStreamType.ScreenSharing).ToList().Count > 0,
                    ProfilePicture = profilePicture,
                    IsSpotlighted = isSpotlightImage || _callService.SpotlightedParticipants.Any(x => x.Id == serviceRemoteParticipant.UserId),
                };

                participants.Add(participantInfo);
            }

            return participants;
        }

        /// <summary>
        /// Mirrors the remote mapping, but the data comes straight from the call service. Video
        /// depends only on a non-null LocalVideoStream, and the profile picture comes from the
        /// image service instead of a contact.
        /// </summary>
        private ParticipantInfo MapLocalParticipantInfo()
        {
            string? spotlightId = _spotlightImageService.SpotlightedImages.FirstOrDefault(si => si.UserId == _callService.UserId)?.SpotlightId;
            bool isSpotlightImage = !string.IsNullOrEmpty(spotlightId);

            return new ParticipantInfo
            {
                AcsUserId = _callService.UserId,
                DisplayName = _callService.DisplayName,
                IsMuted = _callService.IsMuted,
                IsGuest = false,
                IsLocal = true,
                SpotlightImageId = spotlightId ?? string.Empty,
                State = _mapper.Map<Models.Call.ParticipantState>(_callService.CallState),
                HasVideo = !isSpotlightImage && _callService.LocalVideoStream != null,
                ProfilePicture = _imageService.GetCurrentUserProfilePicture(),
                IsSpotlighted = isSpotlightImage || _callService.SpotlightedParticipants.Any(x => x.Id == _callService.UserId),
            };
        }

        private Contact? GetContactFromServiceParticipant(RemoteParticipantInfo remoteParticipantInfo)
        {
            return _contactsService.Instance.FindContactById(remoteParticipantInfo.UserId);
        }

        /// <summary>
        /// Precedence is: the participant's own non-empty name, then the contact's name, then the
        /// localized Unknown string. The contact check is for null only, so an empty contact name
        /// is still returned.
        /// </summary>
        private static string GetDisplayName(RemoteParticipantInfo remoteParticipantInfo, Contact? contact)
        {
            if (!string.IsNullOrEmpty(remoteParticipantInfo?.Name))
                return remoteParticipantInfo.Name;

            if (contact?.Name != null)
                return contact.Name;

            return Strings.Unknown;
        }

        private static string GetProfilePicture(Contact? contact)
        {
            // Without a contact there is no picture, and the empty string stands for that.
            return contact != null ? contact.ProfilePicture : string.Empty;
        }

        /// <summary>
        /// A null EffectiveSettings, a null MeetingInviteOnly, or an EffectiveValue of true all
        /// fall through to the owner check. Only an explicit false allows sharing regardless of
        /// ownership.
        /// </summary>
        private void UpdateCanShareMeetingInvite()
        {
            // Cannot share a meeting invite if we're not in a meeting.
            if (Meeting == null)
                CanShareMeetingInvite = false;
            // Can share a meeting invite if the meeting is not invite only
            else if (_appConfigurationService.EffectiveSettings?.MeetingInviteOnly?.EffectiveValue == false)
                CanShareMeetingInvite = true;
            // Can share a meeting invite if the meeting is invite only, but we are the owner.
            else
                CanShareMeetingInvite = Meeting.OwnerId == _authorizationService.User?.UserId;
        }

        /// <summary>
        /// Shared by every command. It needs an active call, a state other than Disconnected, and a
        /// non-empty CallId on ActiveCallInfo.
        /// </summary>
        private bool CanPerformCallOperation()
        {
            return _callService.IsCallActive && _callService.CallState != Services.Models.Call.CallState.Disconnected && !string.IsNullOrEmpty(_callService.ActiveCallInfo.CallId);
        }

        private bool CanEnableCamera()
        {
            return CanPerformCallOperation() && ParticipantList.Any(p => p.IsLocal && !p.HasVideo);
        }

        private bool CanDisableCamera()
        {
            return CanPerformCallOperation() && ParticipantList.Any(p => p.IsLocal && p.HasVideo);
        }

        /// <summary>
        /// All four conditions are required: call operations are allowed, this user's
        /// camera-control capability is enabled, the user's camera-enabled state is off with an
        /// Idle request state, and the list entry shows no video. A non-Idle request state keeps
        /// the command disabled.
        /// </summary>
        private bool CanEnableRemoteParticipantCamera(string userId)
        {
            return CanPerformCallOperation() && ParticipantHasCapabilityEnabled(ParticipantControlCapabilityType.CameraControl, userId) && _callService.CameraEnabledStates.Any(p => p.ParticipantId == userId && !p.IsEnabled && p.RequestState == ParticipantControlEnabledRequestState.Idle) && ParticipantList.Any(p => p.AcsUserId == userId && !p.HasVideo);
        }

        /// <summary>
        /// Mirror of the enable check: the camera state must be on with an Idle request, and the
        /// list entry must show video.
        /// </summary>
        private bool CanDisableRemoteParticipantCamera(string userId)
        {
            return CanPerformCallOperation() && ParticipantHasCapabilityEnabled(ParticipantControlCapabilityType.CameraControl, userId) && _callService.CameraEnabledStates.Any(p => p.ParticipantId == userId && p.IsEnabled && p.RequestState == ParticipantControlEnabledRequestState.Idle) && ParticipantList.Any(p => p.AcsUserId == userId && p.HasVideo);
        }


        /// <summary>
        /// Returns false when the user has no capabilities entry, when the capability is absent or
        /// null, or when anything in the lookup throws, because the empty catch keeps the false
        /// default.
        /// </summary>
        private bool ParticipantHasCapabilityEnabled(ParticipantControlCapabilityType capabilityType, string userId)
        {
            bool bEnabled = false;

            try
            {
                var parCapsList = _callService.ParticipantControlCapabilities;
                int foundIndex = parCapsList.FindIndex(x => x.ParticipantId == userId);
                if (foundIndex >= 0)
                {
                    var parCaps = parCapsList[foundIndex];

                    if (parCaps.TryGetCapability(capabilityType, out ParticipantControlCapability? capability))
                    {
                        if (capability != null)
                        {
                            bEnabled = capability.Value.Enabled;
                        }
                    }
                }
            }
            catch
            {
            }

            return bEnabled;
        }

        /// <summary>
        /// Covers all five commands. It runs after every list rebuild and whenever camera states or
        /// control capabilities change, since each CanExecute depends on those.
        /// </summary>
        private void CommandsNotifyCanExecuteChanged()
        {
            ToggleSpotlightCommand.NotifyCanExecuteChanged();
            EnableCameraCommand.NotifyCanExecuteChanged();
            DisableCameraCommand.NotifyCanExecuteChanged();
            EnableRemoteParticipantCameraCommand.NotifyCanExecuteChanged();
            DisableRemoteParticipantCameraCommand.NotifyCanExecuteChanged();
        }
    }
}
