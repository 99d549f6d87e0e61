/*
 * Keeps the contacts screen's favourites, groups and search results as observable lists and keeps
 * them in step with the configuration, auth, chat and contacts services. It listens to property
 * callbacks and events on those services, and its handlers update state, start the first directory
 * search or patch pictures and favourite flags on entries already shown. The contacts service can
 * be swapped through the singleton, and ConfigureContactsService then moves every contacts
 * subscription from the old instance to the new one. SearchAsync runs a first page,
 * SearchGetNextPageAsync appends further pages, and UpdateFilteredGroupsAsync re-queries when the
 * group filter changes. Private flags shared between the handlers and SearchAsync decide when a
 * search may be skipped as a repeat.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.Extensions.Logging;
using ServiceContact = Selrodex.UnifiedClient.Services.Models.Contacts.Contact;

namespace Selrodex.UnifiedClient.ViewModels
{
    public partial class ContactsViewModel : ViewModelBase<ContactsNotificationCodeDM>, IContactsViewModel
    {
        private readonly IAppConfigurationService appConfigurationService;
        /// <summary>
        /// Source of the active contacts service; its Instance can change at runtime, signalled by
        /// InstanceChanged, so contactsService is re-read from it rather than held fixed.
        /// </summary>
        private readonly IContactsServiceSingleton contactsServiceSingleton;
        private readonly IChatService chatService;
        private readonly IAuthService authService;
        private readonly IMapper mapper;
        private readonly ILogger logger;

        private bool _disposed;

        /// <summary>
        /// Together with _lastSearchTerm this records the inputs of the last search that ran, so
        /// SearchAsync can skip an identical repeat.
        /// </summary>
        private bool _lastDirectorySearchValue;
        /// <summary>
        /// Set once a first directory search has been started; cleared on logout and whenever
        /// directory search state changes without starting a search, which lets the next such event
        /// search again.
        /// </summary>
        private bool _initialDirectoryLoaded;
        /// <summary>
        /// Forces the next SearchAsync to run even when term and directory flag are unchanged; set
        /// by UpdateFilteredGroupsAsync and reset at the start of each search that runs.
        /// </summary>
        private bool _filteredGroupsChanged;

        /// <summary>
        /// Set to true when a new search starts and, after each next-page request, to whether that
        /// page returned any entries.
        /// </summary>
        public bool MorePagesInSearch { get; private set; }

        /// <summary>
        /// Each change re-evaluates CanStartChat, which requires the Active state.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(StartChatWithUserCommand))]
        private ContactsState contactsState;

        [ObservableProperty]
        private List<ContactDM> contactSearchResults = new();

        [ObservableProperty]
        private List<ContactDM> favourites = new();

        [ObservableProperty]
        private List<ContactGroupDM> contactGroups = new();

        /// <summary>
        /// Group ExternalIds chosen as a filter; an empty sequence means no group filtering.
        /// </summary>
        [ObservableProperty]
        private IEnumerable<string> filteredGroupIds = Array.Empty<string>();

        [ObservableProperty]
        private List<ContactGroupDM> filteredGroups = new();

        [ObservableProperty]
        private bool directorySearchEnabled;

        [ObservableProperty]
        private bool isLoadingFavourites;

        [ObservableProperty]
        private string startChatThreadId = string.Empty;

        [ObservableProperty]
        private string searchTerm = string.Empty;
        private string _lastSearchTerm = string.Empty;

        [ObservableProperty]
        private bool isGlobalSearchBusy;

        [ObservableProperty]
        private bool teamsAdHocCallingEnabled;

        [ObservableProperty]
        private bool isFlatContactsList;

        [ObservableProperty]
        private bool isDirectorySearch;

        /// <summary>
        /// Not readonly because ConfigureContactsService replaces it when the singleton's instance
        /// changes.
        /// </summary>
        private IContactsService contactsService;

        public ContactsViewModel(
            IAppConfigurationService appConfigurationService,
            IContactsServiceSingleton contactsServiceSingleton,
            IChatService chatService,
            IAuthService authService,
            IMapper mapper,
            ILogger<ContactsViewModel> logger)
        {
            this.appConfigurationService = appConfigurationService;
            this.contactsServiceSingleton = contactsServiceSingleton;
            this.contactsService = this.contactsServiceSingleton.Instance;
            this.chatService = chatService;
            this.authService = authService;
            this.mapper = mapper;
            this.logger = logger;

            // These three subscriptions are made once here and removed in Dispose; only the
            // contacts service subscriptions are redone when the instance changes.
            this.appConfigurationService.RegisterPropertyChangedCallback(a => a.EffectiveSettings, HandleApplicationSettingsChanged);
            this.authService.RegisterPropertyChangedCallback(a => a.IsLoggedIn, HandleLoggedInChanged);
            this.chatService.RegisterPropertyChangedCallback(a => a.State, HandleChatServiceStateChanged);
            // Swapping the service instance reruns the wiring with initialization false, so
            // handlers move from the old instance to the new one.
            this.contactsServiceSingleton.InstanceChanged += (s, e) => ConfigureContactsService(initialization: false);
            ConfigureContactsService(initialization: true);
        }

        /// <summary>
        /// On initialization the field already holds the singleton's instance, so only subscription
        /// happens; otherwise every handler is first detached from the old instance, which stops
        /// the old service calling into this view model and avoids doubled handlers on the new one.
        /// </summary>
        private void ConfigureContactsService(bool initialization)
        {
            if (!initialization)
            {
                this.contactsService.RemovePropertyChangedCallback(nameof(contactsService.IsDirectorySearchEnabled), HandleIsDirectorySearchEnabledChanged);
                this.contactsService.RemovePropertyChangedCallback(nameof(contactsService.State), HandleContactsServiceStateChanged);
                this.contactsService.RemovePropertyChangedCallback(nameof(contactsService.ContactGroups), HandleContactGroupsChanged);
                this.contactsService.FavoriteIds.CollectionChanged -= HandleFavoriteIds_CollectionChanged;
                this.contactsService.ContactGroups.CollectionChanged -= HandleContactGroups_CollectionChanged;
                this.contactsService.ContactPictureUpdated -= ContactsService_ContactPictureUpdated;
                this.contactsService.NotificationRaised -= ContactsService_NotificationRaised;
                this.contactsService.ContactDetailsLoaded -= ContactsService_ContactDetailsLoaded;
                // Reassigned only after all removals, because the removals must target the old
                // instance.
                this.contactsService = this.contactsServiceSingleton.Instance;
            }

            this.contactsService.RegisterPropertyChangedCallback(s => s.IsDirectorySearchEnabled, HandleIsDirectorySearchEnabledChanged);
            this.contactsService.RegisterPropertyChangedCallback(s => s.State, HandleContactsServiceStateChanged);
            this.contactsService.RegisterPropertyChangedCallback(s => s.ContactGroups, HandleContactGroupsChanged);
            this.contactsService.FavoriteIds.CollectionChanged += HandleFavoriteIds_CollectionChanged;
            this.contactsService.ContactGroups.CollectionChanged += HandleContactGroups_CollectionChanged;
            this.contactsService.ContactPictureUpdated += ContactsService_ContactPictureUpdated;
            this.contactsService.NotificationRaised += ContactsService_NotificationRaised;
            this.contactsService.ContactDetailsLoaded += ContactsService_ContactDetailsLoaded;
            // Only the Teams directory type gives a flat list; any other type sets
            // IsFlatContactsList to false.
            IsFlatContactsList = this.contactsServiceSingleton.Type == ContactsServiceType.MsTeamsDirectory;
        }

        [RelayCommand(CanExecute = nameof(CanStartChat))]
        public async Task StartChatWithUserAsync(string acsUserId)
        {
            string threadId = await chatService.StartChatWithUsersAsync(string.Empty, new List<string> { acsUserId }, true);
            StartChatThreadId = threadId;
        }

        [RelayCommand(CanExecute = nameof(CanToggleFavourite))]
        public async Task ToggleFavouriteAsync(ContactDM contact)
        {
            var newState = !contact.IsFavorite;
            bool success;
            if (newState)
            {
                success = await contactsService.AddFavouriteAsync(contact.ExternalId);
            }
            else
            {
                success = await contactsService.RemoveFavouriteAsync(contact.ExternalId);
            }
            if (success)
            {
                // update the favorite state for the contact in all instances where it's displayed
                var favouriteContact = Favourites.Find(c => c.ExternalId == contact.ExternalId);
                if (favouriteContact != null)
                {
                    favouriteContact.IsFavorite = newState;
                }
                // A contact may sit in several groups; each group is searched, and the first match
                // within a group is updated.
                foreach (var contactGroup in ContactGroups)
                {
                    var groupContact = contactGroup.Contacts.Find(c => c.ExternalId == contact.ExternalId);
                    if (groupContact != null)
                    {
                        groupContact.IsFavorite = newState;
                    }
                }
                var searchResult = ContactSearchResults.Find(c => c.ExternalId == contact.ExternalId);
                if (searchResult != null)
                {
                    searchResult.IsFavorite = newState;
                }
            }
            else
            {
                logger.LogError("ToggleFavouriteAsync: Unable to toggle contact.");
            }
        }

        [RelayCommand]
        public async Task SearchAsync()
        {
            if (_lastSearchTerm == SearchTerm && _lastDirectorySearchValue == IsDirectorySearch && !_filteredGroupsChanged && _initialDirectoryLoaded)
            {
                return;
            }

            // The last inputs are recorded before awaiting, so a repeat call made while this
            // search is still running is skipped by the check above.
            _lastSearchTerm = SearchTerm;
            _lastDirectorySearchValue = IsDirectorySearch;
            _filteredGroupsChanged = false;

            // A search still running is cancelled through the service before the new one starts.
            if (IsGlobalSearchBusy)
            {
                contactsService.CancelSearch();
            }

            IsGlobalSearchBusy = true;
            // Results are cleared and MorePagesInSearch set to true before the await; the false
            // argument here, against true in SearchGetNextPageAsync, separates a first page from a
            // following one.
            ContactSearchResults = new List<ContactDM>();
            ReloadFilteredContacts();
            MorePagesInSearch = true;
            ProcessSearchContactList(await contactsService.SearchUsersAsync(_lastSearchTerm, IsDirectorySearch, FilteredGroupIds), false);

            IsGlobalSearchBusy = false;
        }

        [RelayCommand]
        public async Task<bool> SearchGetNextPageAsync()
        {
            IsGlobalSearchBusy = true;
            var nextPage = await contactsService.SearchUsersNextPageAsync();
            MorePagesInSearch = nextPage != null && nextPage.Any();

            ProcessSearchContactList(nextPage, true);

            IsGlobalSearchBusy = false;
            return MorePagesInSearch;
        }

        /// <summary>
        /// Rebuilds FilteredGroups from ContactGroups by FilteredGroupIds, so FilteredGroupIds must
        /// be set first; ids a only, with groups a and b held, yields just group a.
        /// </summary>
        public async Task UpdateFilteredGroupsAsync()
        {
            FilteredGroups = ContactGroups.Where(group => FilteredGroupIds.Contains(group.ExternalId)).ToList();

            // Only Teams allows filtering, need to requery when filter changes
            if (contactsServiceSingleton.Type == ContactsServiceType.MsTeamsDirectory)
            {
                // Setting the flag makes SearchAsync run even though term and directory mode are
                // unchanged.
                _filteredGroupsChanged = true;
                await SearchAsync();
            }
        }

        public void Dispose()
        {
            // Standard dispose pattern; the finalizer is suppressed because everything to release
            // is managed subscriptions.
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Guarded by _disposed so repeated calls do nothing; removes subscriptions from the
        /// long-lived services so they no longer reference this view model.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            if (disposing)
            {
                this.appConfigurationService.RemovePropertyChangedCallback(nameof(appConfigurationService.EffectiveSettings), HandleApplicationSettingsChanged);
                this.contactsService.RemovePropertyChangedCallback(nameof(contactsService.State), HandleContactsServiceStateChanged);
                this.contactsService.RemovePropertyChangedCallback(nameof(contactsService.IsDirectorySearchEnabled), HandleIsDirectorySearchEnabledChanged);
                this.authService.RemovePropertyChangedCallback(nameof(authService.IsLoggedIn), HandleLoggedInChanged);
                this.chatService.RemovePropertyChangedCallback(nameof(chatService.State), HandleChatServiceStateChanged);
                this.contactsService.FavoriteIds.CollectionChanged -= HandleFavoriteIds_CollectionChanged;
                this.contactsService.ContactGroups.CollectionChanged -= HandleContactGroups_CollectionChanged;
                this.contactsService.NotificationRaised -= ContactsService_NotificationRaised;
                this.contactsService.ContactPictureUpdated -= ContactsService_ContactPictureUpdated;
                this.contactsService.ContactDetailsLoaded -= ContactsService_ContactDetailsLoaded;
            }
            _disposed = true;
        }

        /// <summary>
        /// Skips the signed-in user's own picture; otherwise copies the new picture onto the
        /// matching favourite and onto every matching entry in every group.
        /// </summary>
        private void ContactsService_ContactPictureUpdated(object sender, ServiceContact e)
        {
            if (e.UserId != this.authService.User?.UserId)
            {
                var favouriteContact = Favourites.Find(c => c.ExternalId == e.ExternalId);
                if (favouriteContact != null)
                {
                    favouriteContact.ProfilePicture = e.ProfilePicture;
                }
                ContactGroups.ForEach(group =>
                {
                    foreach (var groupContact in group.Contacts.Where(c => c.ExternalId == e.ExternalId))
                    {
                        groupContact.ProfilePicture = e.ProfilePicture;
                    }
                });
            }
        }

        /// <summary>
        /// Maps the service's notification codes to the view-model codes, keeping the service's
        /// severity; codes other than these two are not forwarded.
        /// </summary>
        private void ContactsService_NotificationRaised(NotificationArgs<ContactsNotificationCode, object> args)
        {
            switch (args.Code)
            {
                case ContactsNotificationCode.InitializationError:
                    NotificationHelper.Raise(args.Severity, ContactsNotificationCodeDM.InitializationError, "Could not initialize contacts service.", null);
                    break;
                case ContactsNotificationCode.ErrorGettingContacts:
                    NotificationHelper.Raise(args.Severity, ContactsNotificationCodeDM.ErrorGettingContacts, "Could not initialize contacts service.", null);
                    break;
            }
        }

        /// <summary>
        /// When contact details arrive, the filtered view is rebuilt and the current search results
        /// are reprocessed from their ExternalIds as a fresh list.
        /// </summary>
        private void ContactsService_ContactDetailsLoaded(object sender, EventArgs e)
        {
            ReloadFilteredContacts();
            ProcessSearchContactList(ContactSearchResults.Select(contact => contact.ExternalId).ToList(), false);
        }

        /// <summary>
        /// Contacts count as Active only while both the contacts and the chat service are Active.
        /// </summary>
        private void HandleContactsServiceStateChanged()
        {
            ContactsState = contactsService.State == ContactsServiceState.Active && chatService.State == ChatServiceState.Active ? ContactsState.Active : ContactsState.Offline;

            // The previous loading value is kept so the first search runs on the step from
            // Initializing to Active; Initializing then Active starts it once, while Offline then
            // Active does not.
            var oldLoading = IsLoadingFavourites;
            IsLoadingFavourites = contactsService.State == ContactsServiceState.Initializing;
            // refresh directory when we become active
            if (oldLoading && contactsService.State == ContactsServiceState.Active && !_initialDirectoryLoaded)
            {
                // Runs through the command, and the flag is set right after without waiting for
                // the search to finish.
                SearchCommand.Execute(null);
                _initialDirectoryLoaded = true;
            }
        }

        /// <summary>
        /// Only renames groups already held here, matched by ExternalId; adding or removing groups
        /// is not handled by this method.
        /// </summary>
        private void HandleContactGroupsChanged()
        {
            foreach (var contactGroup in ContactGroups)
            {
                var serviceGroup = contactsService.ContactGroups.FirstOrDefault(cg => cg.ExternalId == contactGroup.ExternalId);
                if (serviceGroup != null)
                {
                    contactGroup.Name = serviceGroup.Name;
                }
            }
        }

        private void HandleChatServiceStateChanged()
        {
            // Same rule as in HandleContactsServiceStateChanged, so a change in either service
            // updates ContactsState.
            ContactsState = contactsService.State == ContactsServiceState.Active && chatService.State == ChatServiceState.Active ? ContactsState.Active : ContactsState.Offline;
        }

        /// <summary>
        /// The Graph directory type always passes the group test; the Teams type with a filter
        /// requires membership in a selected group; other types pass only when no filter is set.
        /// The signed-in user is always excluded, and an empty SearchTerm matches every contact
        /// that passes.
        /// </summary>
        private bool IsFilteredContact(ServiceContact contact)
        {
            bool isFilteringByGroup = FilteredGroupIds.Any();
            // Include contact if directory is not org wide or we're not filtering contact groups
            bool isInGroup = contactsServiceSingleton.Type == ContactsServiceType.MsGraphDirectory || !isFilteringByGroup;
            // org wide directory and filtering by contact group?
            if ((contactsServiceSingleton.Type == ContactsServiceType.MsTeamsDirectory) && isFilteringByGroup)
            {
                // check to see if contact is member of selected filter groups
                isInGroup = contact.MemberOf.Any(groupId => FilteredGroupIds.Contains(groupId));
            }
            // A null name gives an empty list, so only an empty SearchTerm can match. For a name
            // "Smith, John" the parts are "Smith," and "John" plus the whole string, so the term
            // "john" matches ignoring case.
            var nameParts = contact.Name?.Split(" ").ToList() ?? new List<string>();
            if (!string.IsNullOrEmpty(contact.Name))
            {
                // some directory names are LastName, FirstName, search entire string and each part
                nameParts.Add(contact.Name);
            }
            if (isInGroup && contact.UserId != this.authService.User?.UserId)
            {
                return string.IsNullOrEmpty(SearchTerm) || nameParts.Exists(name => name.Contains(SearchTerm, StringComparison.InvariantCultureIgnoreCase));
            }
            return false;
        }

        private void HandleApplicationSettingsChanged()
        {
            // A null EffectiveSettings leaves the previous value; a missing setting or value falls
            // back to false.
            if (appConfigurationService.EffectiveSettings != null)
            {
                TeamsAdHocCallingEnabled = appConfigurationService.EffectiveSettings.TeamsAdHocCallingEnabled?.EffectiveValue ?? false;
            }
        }

        /// <summary>
        /// Enabling directory search while the service is Active and no first search has run starts
        /// it once; any other case, including disabling, clears _initialDirectoryLoaded so a later
        /// enable searches again.
        /// </summary>
        private void HandleIsDirectorySearchEnabledChanged()
        {
            DirectorySearchEnabled = contactsService.IsDirectorySearchEnabled;
            if (DirectorySearchEnabled && contactsService.State == ContactsServiceState.Active && !_initialDirectoryLoaded)
            {
                SearchCommand.Execute(null);
                _initialDirectoryLoaded = true;
            }
            else
            {
                _initialDirectoryLoaded = false;
            }
        }

        private void HandleLoggedInChanged()
        {
            // On logout every list is emptied and the search memory reset, so the next session's
            // first search is not skipped as a repeat.
            if (!authService.IsLoggedIn)
            {
                ContactSearchResults = new List<ContactDM>();
                Favourites = new List<ContactDM>();
                ContactGroups = new List<ContactGroupDM>();
                _lastSearchTerm = string.Empty;
                _initialDirectoryLoaded = false;
            }
        }

        /// <summary>
        /// Requires the Active state, a non-blank id and no chat start already running, so two
        /// starts cannot overlap.
        /// </summary>
        private bool CanStartChat(string acsAccessId)
        {
            return ContactsState == ContactsState.Active &&
                !string.IsNullOrWhiteSpace(acsAccessId) &&
                !StartChatWithUserCommand.IsRunning;
        }

        /// <summary>
        /// Blocks a second toggle while one is still running.
        /// </summary>
        private bool CanToggleFavourite(ContactDM contact)
        {
            return !ToggleFavouriteCommand.IsRunning;
        }

        /// <summary>
        /// Compares with the signed-in user's id; with no user signed in, the comparison is against
        /// null.
        /// </summary>
        private bool IsNotCurrentUser(ServiceContact serviceContact)
        {
            return serviceContact.UserId != authService.User?.UserId;
        }
    }
}
