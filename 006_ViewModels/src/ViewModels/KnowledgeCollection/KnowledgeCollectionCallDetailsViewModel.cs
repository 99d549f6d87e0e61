/*
 * Keeps the state a view shows for one call inside a knowledge collection: the selected
 * collection, the call's details, its participants, its images and video recordings, and media
 * lists filtered by type. Selection flows through chained observable properties: a collection id
 * resolves to a cached collection, a call summary id resolves to a call id, the call id is looked
 * up asynchronously to give call details, and those details in turn fill participants, media and
 * edit rights. Callbacks registered in the constructor refresh this state when collections, the
 * active call, call state or settings change, and Dispose removes them. SetForActiveCall switches
 * the instance to follow the collection and call the service reports as active.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Services.Models.Contacts;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection
{
    public partial class KnowledgeCollectionCallDetailsViewModel : ViewModelBase, IKnowledgeCollectionCallDetailsViewModel
    {        
        /// <summary>
        /// Setting this resolves CurrentKnowledgeCollection from the service cache through
        /// OnCurrentKnowledgeCollectionIdChanged.
        /// </summary>
        [ObservableProperty]
        private string _currentKnowledgeCollectionId = string.Empty;

        [ObservableProperty]
        private string _currentCallId = string.Empty;

        /// <summary>
        /// A non-empty value selects the collection's call with that summary id, which then loads
        /// that call's details.
        /// </summary>
        [ObservableProperty]
        private string _currentCallSummaryId = string.Empty;

        [ObservableProperty]
        private KnowledgeCollectionDM? _currentKnowledgeCollection;

        [ObservableProperty]
        private bool _canShowEndOfCallNotes;

        [ObservableProperty]
        private bool _canEditEndOfCallNotes;

        [ObservableProperty]
        private CallDetailsDM? _currentCallDetails;

        [ObservableProperty]
        private List<ContactDM> _callParticipants = [];

        [ObservableProperty]
        private List<ImageKnowledgeItemDM> _callImages = [];

        [ObservableProperty]
        private List<VideoRecordingKnowledgeItemDM> _callVideoRecordings = [];

        /// <summary>
        /// A flags value; both filter methods treat the default (no bits set) as showing images and
        /// videos alike.
        /// </summary>
        [ObservableProperty]
        private KnowledgeCollectionCallMediaFilters _callMediaFilters = default;

        /// <summary>
        /// Media of the current call only, newest first, rebuilt by SetFilteredCallMedia.
        /// </summary>
        [ObservableProperty]
        private List<KnowledgeItemDM> _callFilteredMedia = [];

        /// <summary>
        /// Media of the whole collection, newest first, rebuilt by SetFilteredCollectionMedia.
        /// </summary>
        [ObservableProperty]
        private List<KnowledgeItemDM> _collectionFilteredMedia = [];

        /// <summary>
        /// Recomputed only while CurrentCallDetails is set; otherwise it keeps its previous value.
        /// </summary>
        [ObservableProperty]
        private bool _isActiveCall = false;

        private readonly IContactsServiceSingleton _contactsService;
        private readonly IKnowledgeCollectionService _knowledgeCollectionService;
        private readonly ICallService _callService;
        private readonly IAppConfigurationService _appConfigurationService;
        private readonly IAuthService _authService;
        private readonly IMapper _mapper;
        /// <summary>
        /// Set by SetForActiveCall and cleared by no shown code; HandleActiveCallChanged does
        /// nothing while it is false.
        /// </summary>
        private bool _forActiveCall = false;
        private bool _disposed = false;
        /// <summary>
        /// Server id of the connected call, or empty in any other call state; compared against
        /// CurrentCallDetails.ServerCallId.
        /// </summary>
        private string _activeServerCallId = string.Empty;

        public KnowledgeCollectionCallDetailsViewModel(
            IContactsServiceSingleton contactsService, 
            IKnowledgeCollectionService knowledgeCollectionService, 
            ICallService callService,
            IAppConfigurationService appConfigurationService,
            IAuthService authService,
            IMapper mapper)
        {
            // dependency injection without attribute requires initialization here            
            _contactsService = contactsService;
            _knowledgeCollectionService = knowledgeCollectionService;
            _callService = callService;
            _appConfigurationService = appConfigurationService;
            _authService = authService;
            _mapper = mapper;

            // Each registration is undone in Dispose(bool); until then the services keep invoking
            // these handlers on this instance.
            _knowledgeCollectionService.RegisterPropertyChangedCallback(nameof(_knowledgeCollectionService.KnowledgeCollections), HandleKnowledgeCollectionsChanged);
            _knowledgeCollectionService.RegisterPropertyChangedCallback(nameof(_knowledgeCollectionService.ActiveCallCollectionId), HandleActiveCallChanged);
            _callService.RegisterPropertyChangedCallback(nameof(_callService.CallState), HandleCallStateChanged);
            _appConfigurationService.RegisterPropertyChangedCallback(nameof(_appConfigurationService.EffectiveSettings), HandleApplicationSettingsChanged);
            _knowledgeCollectionService.NotificationRaised += KnowledgeCollectionService_NotificationRaised;
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes a second Dispose a no-op, so callbacks are never removed twice.
            if (!_disposed)
            {
                // Callbacks are removed only on the explicit Dispose path, not when called with
                // disposing false.
                if (disposing)
                {
                    // unregister service events
                    _knowledgeCollectionService.RemovePropertyChangedCallback(nameof(_knowledgeCollectionService.KnowledgeCollections), HandleKnowledgeCollectionsChanged);
                    _knowledgeCollectionService.RemovePropertyChangedCallback(nameof(_knowledgeCollectionService.ActiveCallCollectionId), HandleActiveCallChanged);
                    _callService.RemovePropertyChangedCallback(nameof(_callService.CallState), HandleCallStateChanged);
                    _appConfigurationService.RemovePropertyChangedCallback(nameof(_appConfigurationService.EffectiveSettings), HandleApplicationSettingsChanged);
                    _knowledgeCollectionService.NotificationRaised -= KnowledgeCollectionService_NotificationRaised;
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        #region Commands

        [RelayCommand]
        public void SetCallMediaFilter(KnowledgeCollectionCallMediaFilters filter)
        {
            // The filter is stored first because both filter methods read CallMediaFilters.
            CallMediaFilters = filter;
            SetFilteredCallMedia();
            SetFilteredCollectionMedia();
        }

        [RelayCommand]
        public void SetForActiveCall()
        {
            _forActiveCall = true;
            // Loads at once rather than waiting for the next ActiveCallCollectionId change.
            HandleActiveCallChanged();
        }

        #endregion

        #region Public Methods

        public void NotifyShowEndOfCallNotes()
        {
            // Both ids must be non-empty; otherwise the request is dropped without notice.
            if(!string.IsNullOrEmpty(CurrentKnowledgeCollectionId) && !string.IsNullOrEmpty(CurrentCallDetails?.ServerCallId)) { 
                _knowledgeCollectionService.NotifyShowEndOfCallNotes(CurrentKnowledgeCollectionId, CurrentCallDetails.ServerCallId);
            }
        }

        #endregion

        #region Private Methods

        private async void HandleActiveCallChanged()
        {
            if (_forActiveCall)
            {
                // Fetches by the service's current active collection id; setting
                // CurrentKnowledgeCollection below also runs OnCurrentKnowledgeCollectionChanged,
                // which refreshes the call's images, videos and IsActiveCall.
                Selrodex.UnifiedClient.Services.Models.KnowledgeCollection.KnowledgeCollection? KnowledgeCollectionFetched = await _knowledgeCollectionService.GetKnowledgeCollectionAsync(_knowledgeCollectionService.ActiveCallCollectionId);
                if (KnowledgeCollectionFetched != null)
                {
                    CurrentKnowledgeCollection = _mapper.Map<KnowledgeCollectionDM>(KnowledgeCollectionFetched);
                    CallDetails? ActiveCallFetched = await _knowledgeCollectionService.GetActiveCallDetailsAsync();
                    if (ActiveCallFetched != null)
                    {
                        // Setting the details runs OnCurrentCallDetailsChanged, which fills call
                        // id, participants, media and edit rights before the explicit re-filter.
                        CurrentCallDetails = _mapper.Map<CallDetailsDM>(ActiveCallFetched);
                        SetFilteredCallMedia();
                    }
                    // Runs even when no active call was found, so the collection-wide list still
                    // matches the fetched collection.
                    SetFilteredCollectionMedia();
                }
                else
                {
                    CurrentKnowledgeCollection = null;
                    CurrentCallDetails = null;
                    // The lists are cleared in place, so their references are unchanged and no
                    // setter would fire; the explicit notifications make bindings re-read them.
                    CallFilteredMedia.Clear();
                    CollectionFilteredMedia.Clear();
                    OnPropertyChanged(nameof(CallFilteredMedia));
                    OnPropertyChanged(nameof(CollectionFilteredMedia));
                }
            }
        }

        private void HandleApplicationSettingsChanged()
        {
            // Any null along the chain yields false, so notes stay hidden until the settings
            // enable them.
            CanShowEndOfCallNotes = _appConfigurationService.EffectiveSettings?.EndOfCallNotesEnabled?.EffectiveValue == true;
        }


        private void HandleKnowledgeCollectionsChanged()
        {
            if (CurrentKnowledgeCollection != null)
            {
                // Matches by Id against the service's current list; if the collection is gone,
                // nothing changes and the old copy stays shown.
                Selrodex.UnifiedClient.Services.Models.KnowledgeCollection.KnowledgeCollection? updatedKnowledgeCollection = _knowledgeCollectionService.KnowledgeCollections.FirstOrDefault((c) => c.Id == CurrentKnowledgeCollection.Id);
                if (updatedKnowledgeCollection != null)
                {
                    CurrentKnowledgeCollection = _mapper.Map<KnowledgeCollectionDM>(updatedKnowledgeCollection);
                    SetImagesForCall();
                    SetVideoRecordingsForCall();
                    SetFilteredCollectionMedia();
                    SetIsActiveCall();
                }
            }
        }


        private async void HandleCallStateChanged()
        {
            // Example: on Connected the server id is fetched and stored; on any other state it
            // becomes empty, which makes SetIsActiveCall yield false.
            _activeServerCallId = (_callService.CallState == CallState.Connected) ? await _callService.GetServerCallIdAsync() : string.Empty;
            SetIsActiveCall();
        }

        private void SetIsActiveCall()
        {
            if (CurrentCallDetails != null)
            {
                // True only if the call service reports an active call, its server id is
                // non-empty, and it equals the displayed call's server id.
                IsActiveCall = _callService.IsCallActive &&
                    !string.IsNullOrEmpty(_activeServerCallId) &&
                    _activeServerCallId == CurrentCallDetails.ServerCallId;
            }
        }


        private void SetCallParticipants()
        {
            CallParticipants.Clear();
            // Where is evaluated lazily, so the duplicate check sees entries added earlier in this
            // same loop; a participant listed twice with one UserId and no known contact is added
            // once, because the placeholder sets AcsId to that UserId.
            foreach (CallDetailsParticipantDM participant in (CurrentCallDetails?.Participants ?? []).Where(
                (p) => CallParticipants.Find((c) => c.AcsId == p.UserId) == null
                ))
            {
                // Known contacts are mapped from the contacts service; others get a placeholder
                // named after the participant, or the localized Unknown text when the name is
                // empty.
                Contact contact = _contactsService.Instance.FindContactById(participant.UserId);
                CallParticipants.Add(
                    contact != null ? _mapper.Map<ContactDM>(contact) :
                        new ContactDM()
                        {
                            UserId = participant.UserId,
                            AcsId = participant.UserId,
                            Name = !string.IsNullOrEmpty(participant.Name) ?
                                participant.Name :
                                Resources.Strings.Unknown
                        });
            }
            // Assigning a new sorted list raises the change through the setter; the explicit call
            // that follows raises it again.
            CallParticipants = CallParticipants.OrderBy((cp) => cp.Name).ToList();
            OnPropertyChanged(nameof(CallParticipants));
        }

        private void SetImagesForCall()
        {
            if (CurrentKnowledgeCollection != null && CurrentCallDetails != null)
            {
                CallImages.Clear();
                // Replaces the list contents with this call's images, selected by server call id,
                // then re-filters so CallFilteredMedia includes them.
                CallImages.AddRange(CurrentKnowledgeCollection.ImagesForCall(CurrentCallDetails?.ServerCallId ?? string.Empty));
                OnPropertyChanged(nameof(CallImages));
                SetFilteredCallMedia();
            }
        }

        private void SetVideoRecordingsForCall()
        {
            if (CurrentKnowledgeCollection != null && CurrentCallDetails != null)
            {
                CallVideoRecordings.Clear();
                CallVideoRecordings.AddRange(CurrentKnowledgeCollection.VideoRecordingsForCall(CurrentCallDetails?.ServerCallId ?? string.Empty));
                OnPropertyChanged(nameof(CallVideoRecordings));
                SetFilteredCallMedia();
            }
        }

        private void SetFilteredCallMedia()
        {
            List<KnowledgeItemDM> MediaItems = [];
            // Example: with Images alone only images are added; with Images|Videos or the default
            // zero value both kinds are added. Items are then ordered newest first.
            if (CallMediaFilters == default || CallMediaFilters.HasFlag(KnowledgeCollectionCallMediaFilters.Images))
            {
                MediaItems.AddRange(CallImages);
            }
            if (CallMediaFilters == default || CallMediaFilters.HasFlag(KnowledgeCollectionCallMediaFilters.Videos))
            {
                MediaItems.AddRange(CallVideoRecordings);
            }
            CallFilteredMedia = MediaItems.OrderByDescending((item) => item.CreatedDateTime).ToList();
            OnPropertyChanged(nameof(CallFilteredMedia));
        }

        private void SetFilteredCollectionMedia()
        {
            List<KnowledgeItemDM> MediaItems = [];
            // With no collection the result is an empty list, still published so bindings clear.
            if (CurrentKnowledgeCollection != null)
            {
                if (CallMediaFilters == default || CallMediaFilters.HasFlag(KnowledgeCollectionCallMediaFilters.Images))
                {
                    MediaItems.AddRange(CurrentKnowledgeCollection.Images);
                }
                if (CallMediaFilters == default || CallMediaFilters.HasFlag(KnowledgeCollectionCallMediaFilters.Videos))
                {
                    MediaItems.AddRange(CurrentKnowledgeCollection.VideoRecordings);
                }
            }
            CollectionFilteredMedia = MediaItems.OrderByDescending((item) => item.CreatedDateTime).ToList();
            OnPropertyChanged(nameof(CollectionFilteredMedia));
        }

        private void KnowledgeCollectionService_NotificationRaised(NotificationArgs<KnowledgeCollectionNotificationCode, object> args)
        {
            // The service code is mapped to the view-model enum before comparing. Calling the
            // partial hook directly re-fetches the call details even though CurrentCallId is
            // unchanged, which assigning the same value would not do.
            if (_mapper.Map<KnowledgeCollectionNotificationCodeDM>(args.Code) == KnowledgeCollectionNotificationCodeDM.EndOfCallNotesUpdated)
                OnCurrentCallIdChanged(CurrentCallId);
        }

        /// <summary>
        /// Uses only the service's cache, with no fetch; setting the collection writes the id back
        /// in OnCurrentKnowledgeCollectionChanged, which stops there because the generated setter
        /// ignores an equal value.
        /// </summary>
        partial void OnCurrentKnowledgeCollectionIdChanged(string value) =>
            CurrentKnowledgeCollection = string.IsNullOrEmpty(value) ? null : _mapper.Map<KnowledgeCollectionDM>(_knowledgeCollectionService.GetCachedKnowledgeCollection(value));

        partial void OnCurrentKnowledgeCollectionChanged(KnowledgeCollectionDM? value)
        {
            // Keeps the id in step when the collection is set directly, as HandleActiveCallChanged
            // does.
            CurrentKnowledgeCollectionId = value?.Id ?? string.Empty;
            SetImagesForCall();
            SetVideoRecordingsForCall();
            SetIsActiveCall();
        }

        async partial void OnCurrentCallIdChanged(string value)
        {
            // The call must be listed in the current collection; if it is not, or the id is empty,
            // the details are cleared.
            CallKnowledgeItemDM? callItem = CurrentKnowledgeCollection?.Calls.Find((c) => c.Id == value);
            if (string.IsNullOrEmpty(value) || CurrentKnowledgeCollection == null || callItem == null)
            {
                CurrentCallDetails = null;
            }
            else
            {
                // Loads every call of the collection and picks the one whose server id matches the
                // listed call item.
                List<CallDetails>? collectionCalls = await _knowledgeCollectionService.GetKnowledgeCollectionCallsAsync(CurrentKnowledgeCollection.Id);
                CurrentCallDetails = _mapper.Map<CallDetailsDM>(collectionCalls?.Find((c) => c.ServerCallId == callItem.ServerCallId));
            }
        }

        partial void OnCurrentCallSummaryIdChanged(string value)
        {
            // An empty summary id is ignored, so clearing it leaves the current call selected.
            if (!string.IsNullOrEmpty(value))
            {
                CurrentCallId = CurrentKnowledgeCollection?.Calls.Find((c) => c.CallSummaryId == value)?.Id ?? string.Empty;
            }
        }

        partial void OnCurrentCallDetailsChanged(CallDetailsDM? value)
        {
            // Derives call id and summary id from the details; setting CurrentCallId to a
            // different value runs OnCurrentCallIdChanged, which loads the details again.
            CallKnowledgeItemDM? callItem = CurrentKnowledgeCollection?.Calls.Find((c) => c.ServerCallId == value?.ServerCallId);
            CurrentCallId = callItem?.Id ?? string.Empty;
            CurrentCallSummaryId = callItem?.CallSummaryId ?? string.Empty;
            // Example: with notes shown, the call found in the collection and a signed-in user id,
            // a tenant administrator may edit, and so may a non-administrator listed among the
            // call's participants.
            CanEditEndOfCallNotes = CanShowEndOfCallNotes &&
                callItem != null &&
                !string.IsNullOrEmpty(_authService.AcsUserId) &&
                ((_authService.User != null && _authService.User.IsTenantAdministrator) ||
                CurrentCallDetails?.Participants.Find((p) => p.UserId == _authService.AcsUserId) != null);
            // Rebuilds every list derived from the call, then the active-call flag.
            SetCallParticipants();
            SetImagesForCall();
            SetVideoRecordingsForCall();
            SetIsActiveCall();
        }

        #endregion
    }
}
