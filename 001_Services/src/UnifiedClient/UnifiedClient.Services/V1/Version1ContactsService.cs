/*
 * Keeps the contact list for the V1 contacts configuration in step with ACS token messages,
 * configuration messages and changes to the signed-in user. A token-available or V1-configured
 * message runs LoadAllContactsAsync. That method loads team member ids, favourites, group contacts
 * and then details for every contact. A revoked token or another configuration clears everything
 * and cancels the running search and load. Directory search pages through Graph results, filtered
 * by the same team ids. Favourites that can't be resolved locally are queued and resolved in
 * background batches. The login cancellation token is shared by loading, favourite changes and
 * those batch lookups.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.Contacts;
using Selrodex.UnifiedClient.Services.Services.Graph;
using Selrodex.UnifiedClient.Utility.Extensions;
using Microsoft.Extensions.Logging;

namespace Selrodex.UnifiedClient.Services;

public partial class Version1ContactsService : BaseContactsService, IVersion1ContactsService
{
    #region Members

    /// <summary>
    /// External object ids of favourites not yet present in AllContacts. LoadFavouritesDetails
    /// fills it and ProcessFavouriteRequestsAsync drains it on a thread-pool task, so it is a
    /// concurrent queue.
    /// </summary>
    private readonly ConcurrentQueue<string> _favouriteContactRequests = new();
    private readonly IContactsProvider graphContactsProvider;
    private readonly IGraphGroupWebProvider graphGroupsProvider;
    private readonly IAcsAccessTokenService acsAccessTokenService;
    private readonly IIdentityService identityService;
    /// <summary>
    /// Set while a drain loop runs, so ProcessFavouriteRequests doesn't start a second one.
    /// </summary>
    private bool _processingFavouriteRequests;

    /// <summary>
    /// True only after a ContactsServiceConfiguredMessage of type V1. LoadAllContactsAsync does
    /// nothing while it is false.
    /// </summary>
    private bool _configured;

    /// <summary>
    /// Backs the generated IsDirectorySearchEnabled property, which gates SearchUsersInternalAsync
    /// and is recomputed by UpdateIsDirectorySearchEnabled.
    /// </summary>
    [ObservableProperty] private bool _isDirectorySearchEnabled;

    /// <summary>
    /// Replaced at the start of every search; CancelSearch cancels whichever one is current.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSearch;
    /// <summary>
    /// CancelLogin swaps this for an already-cancelled source. Favourite calls then see a cancelled
    /// token until LoadAllContactsAsync creates a new source.
    /// </summary>
    private CancellationTokenSource _cancellationTokenLogin;
    /// <summary>
    /// Captured at construction and used to post favourite lookup results back to that context. It
    /// is null if constructed where no context is set.
    /// </summary>
    private SynchronizationContext _syncContext;
    /// <summary>
    /// Graph user ids of the members of the user's teams. Null means no team filter. An empty list
    /// filters out every search result, favourite and group member.
    /// </summary>
    private List<string> _teamGraphUserIds;
    /// <summary>
    /// Visible groups used by the last load, compared against the current user in
    /// HandleAuthUserChangedAsync.
    /// </summary>
    private List<string> _visibleGroupIds = new();
    private bool _hasAcsToken; // keeps track of when an acs token is available

    #endregion

    #region Constructor

    public Version1ContactsService(IBaseServices baseServices, IContactsProvider graphContactsProvider,
        IGraphGroupWebProvider graphGroupsProvider, IAcsAccessTokenService acsAccessTokenService,
        IIdentityService identityService, ILogger<Version1ContactsService> logger, IImageService imageService,
        IUserService userService, IAuthService authService, IAppConfigurationService appConfigurationService)
        : base(imageService, userService, authService, appConfigurationService, logger, baseServices)
    {
        // Stays Initializing until the first load finishes and sets Idle.
        State = ContactsServiceState.Initializing;
        this.graphContactsProvider = graphContactsProvider;
        this.graphGroupsProvider = graphGroupsProvider;
        this.acsAccessTokenService = acsAccessTokenService;
        this.identityService = identityService;

        _cancellationTokenSearch = new();
        _cancellationTokenLogin = new();
        _syncContext = SynchronizationContext.Current;
        // A change of identities can grant or remove User.Read.All. Queued favourites held back
        // for lack of that scope are retried, and the scope-dependent values are refreshed.
        identityService.RegisterPropertyChangedCallback(nameof(IIdentityService.Identities), () =>
        {
            ProcessFavouriteRequests();
            OnPropertyChanged(nameof(IsUserReadAllEnabled));
            UpdateIsDirectorySearchEnabled();
        });
        appConfigurationService.RegisterPropertyChangedCallback(static s => s.EffectiveSettings, UpdateIsDirectorySearchEnabled);
        authService.RegisterPropertyChangedCallback(nameof(authService.User), HandleAuthUserChangedAsync);
        
        // These message handlers are what start loading and clearing contacts.
        RegisterEvents();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Controls directory search and favourite lookups, and is passed negated to the ACS id lookup.
    /// </summary>
    public virtual bool IsUserReadAllEnabled => identityService.IsAuthorizedForScopes(IdentityType.Microsoft, "User.Read.All");

    #endregion

    public override async Task<List<string>> SearchUsersAsync(string searchText, bool directorySearch, IEnumerable<string> filteredGroupIds)
    {
        // Always starts from the first page using only the search text.
        return await SearchUsersInternalAsync(searchText);
    }
    public override async Task<List<string>> SearchUsersNextPageAsync()
    {
        // Continues from the paging state the Graph provider kept from the previous search.
        return await SearchUsersInternalAsync(string.Empty, false);
    }

    /// <summary>
    /// Returns null when directory search is off or the search was cancelled. Pages are fetched
    /// until one comes back null or empty, or the filtered total reaches UserSearchPageSize. For
    /// example, with a size of 20 and the team filter keeping 5 per page, four pages are fetched.
    /// </summary>
    private async Task<List<string>> SearchUsersInternalAsync(string searchText = "",bool firstPage = true)
    {
        List<string> searchContactIds = null;
        if (IsDirectorySearchEnabled)
        {
            try
            {
                // A fresh source per search, so an earlier CancelSearch does not cancel this one.
                _cancellationTokenSearch = new();
                var token = _cancellationTokenSearch.Token; 
                List<Contact> searchContacts = new();
                List<Contact> directoryPage;
                do
                {
                    if (firstPage)
                    {
                        directoryPage = await graphContactsProvider.SearchUsersAsync(searchText, SettingsProvider.ContactsServiceSettings.UserSearchPageSize, token);
                    }
                    else
                    {
                        directoryPage = await graphContactsProvider.SearchUsersNextPageAsync(token);
                        
                    }
                    if (directoryPage != null)
                    {
                        searchContacts.AddRange(_teamGraphUserIds == null ? directoryPage : directoryPage.IntersectBy(_teamGraphUserIds, contact => contact.ExternalId).ToList());
                    }
                    // After the first pass every further pass asks for the next page, even when
                    // called for the first page.
                    firstPage = false;
                }
                while (directoryPage != null && directoryPage.Count > 0 && searchContacts.Count()<SettingsProvider.ContactsServiceSettings.UserSearchPageSize);
                // Cancellation inside the provider calls surfaces as the TaskCanceledException
                // caught below.
                searchContactIds = await ProcessSearchResultsAsync(searchContacts, token);
            }
            catch (TaskCanceledException)
            {
                searchContactIds = null;
            }
        }

        return searchContactIds;
    }

    private async Task<List<string>> ProcessSearchResultsAsync(List<Contact> searchContacts, CancellationToken token)
    {
        if (searchContacts != null && !token.IsCancellationRequested)
        {
            var newUserContacts = new List<Contact>();
            // remove any already existing users
            newUserContacts.AddRange(searchContacts.Where(AllContacts.TryAdd));
            // User ids are mapped before details load because ConfigureAcsIdsAsync only looks up
            // contacts that already have a UserId.
            await ConfigureSelrodexUserIdsAsync(newUserContacts, token);
            await LoadContactDetailsAsync(newUserContacts, token);
        }
        else
        {
            searchContacts = null;
        }

        return searchContacts?.Select(contact => contact.ExternalId).ToList();
    }

    public override async Task<bool> AddFavouriteAsync(string externalId)
    {
        // Uses the login token so favourite changes stop when the login is cancelled.
        return await AddFavouriteAsync(externalId, _cancellationTokenLogin.Token);
    }

    public override async Task<bool> RemoveFavouriteAsync(string externalId)
    {
        return await RemoveFavouriteAsync(externalId, _cancellationTokenLogin.Token);
    }

    public override void CancelSearch()
    {
        if (!_cancellationTokenSearch.IsCancellationRequested)
        {
            _cancellationTokenSearch.Cancel();
        }
    }

    /// <summary>
    /// A disposed source throws ObjectDisposedException when its Token is read. Swapping in a
    /// pre-cancelled source lets later callers get a cancelled token instead.
    /// </summary>
    private void CancelLogin()
    {
        if (!_cancellationTokenLogin.IsCancellationRequested)
        {
            _cancellationTokenLogin.Cancel();
            _cancellationTokenLogin.Dispose();
            var cancelledSource = new CancellationTokenSource();
            cancelledSource.Cancel();
            _cancellationTokenLogin = cancelledSource;
        }
    }

    private void RegisterEvents()
    {
        MessengerService.Register<AcsTokenMessage>(this, HandleAcsTokenMessage);
        MessengerService.Register<ContactsServiceConfiguredMessage>(this, HandleContactsServiceConfiguredMessage);
    }

    /// <summary>
    /// Both branches leave _hasAcsToken matching the last message, which HandleAuthUserChangedAsync
    /// checks before reloading.
    /// </summary>
    private async void HandleAcsTokenMessage(object o, AcsTokenMessage acsTokenMessage)
    {
        if (acsTokenMessage.Type == AcsTokenMessageType.TokenAvailable)
        {
            _hasAcsToken = true;
            await LoadAllContactsAsync();
        }
        else if (acsTokenMessage.Type == AcsTokenMessageType.TokenRevoked)
        {
            _hasAcsToken = false;
            ClearContacts();
            CancelSearch();
            CancelLogin();
        }
    }

    /// <summary>
    /// Reloads only when idle, signed in and holding a token, and the visible group set differs in
    /// either direction. For example, {A,B} becoming {A,C} reloads because C is new. Order alone
    /// never triggers a reload.
    /// </summary>
    private async void HandleAuthUserChangedAsync()
    {
        if (State == ContactsServiceState.Idle && authService.User != null && _hasAcsToken)
        {
            if(authService.User.VisibleGroups.Except(_visibleGroupIds).Any() || _visibleGroupIds.Except(authService.User.VisibleGroups).Any())
            {
                ClearContacts();
                await LoadAllContactsAsync();

            }
        }
    }

    private async void HandleContactsServiceConfiguredMessage(object o, ContactsServiceConfiguredMessage message)
    {
        // Any other service type means V1 is inactive. Only a change of state acts, so repeated
        // identical messages are ignored.
        bool configured = message.Type == ContactsServiceType.V1;
        if (_configured != configured)
        {
            _configured = configured;
            if (_configured)
            {
                await LoadAllContactsAsync();
            }
            else
            {
                ClearContacts();
                CancelSearch();
                CancelLogin();
            }
        }
    }

    /// <summary>
    /// Team ids load first because they filter favourites and group members, and details load last
    /// for everything added. State returns to Idle and ContactsLoaded is sent even after errors.
    /// After a cancellation the collection sent is the cleared one.
    /// </summary>
    private async Task LoadAllContactsAsync()
    {
        if (_configured && authService.User != null)
        {
            State = ContactsServiceState.GettingContacts;
            try
            {
                _cancellationTokenLogin = new();
                var token = _cancellationTokenLogin.Token;
                // Snapshot taken before loading so later user changes are compared with what this
                // load used.
                _visibleGroupIds = authService.User.VisibleGroups;
                await LoadTeamContactIdsAsync(token);

                var users = await userService.LoadFavoritesAsync(token);
                if (users?.Count > 0)
                {
                    if (_teamGraphUserIds != null)
                    {
                        // Favourites outside the user's teams are dropped.
                        users = users.IntersectBy(_teamGraphUserIds, user => user.ExternalObjectId).ToList();
                    }
                    LoadFavouritesDetails(users);
                }

                await LoadGroupContactsAsync(token);
                await LoadContactDetailsAsync(AllContacts, token);
            }
            catch (Exception e) when (e is FileNotFoundException or InvalidDataException)
            {
                logger.LogError(e, "ContactsService::HandleAcsTokenMessage: {ExceptionMessage}", e.Message);
                NotificationHelper.RaiseError(ContactsNotificationCode.ErrorGettingContacts);
            }
            catch (TaskCanceledException)
            {
                // A cancelled load discards its partial results.
                ClearContacts();
            }
            catch (Exception e)
            {
                logger.LogError(e, "ContactsService::LoadAllContactsAsync: {ExceptionMessage}", e.Message);
                NotificationHelper.RaiseError(ContactsNotificationCode.ErrorGettingContacts);
            }

            State = ContactsServiceState.Idle;
            MessengerService.Send(new ContactsMessage(ContactsMessageType.ContactsLoaded, AllContacts));
        }
    }

    /// <summary>
    /// Flags new contacts as favourites. Where a contact with the same key already exists, the
    /// existing instance is flagged instead, since it is the one kept in AllContacts.
    /// </summary>
    private void AddFavoritedContactsToAllContacts(List<Contact> newContacts)
    {

        newContacts.ForEach(c => c.IsFavorite = true);
        AllContacts.AddRange(newContacts, out _, out var existingContacts);
        GetContactsByExternalIds(existingContacts.Select(c => c.ExternalId)).ForEach(c => c.IsFavorite = true);
        FavoriteIds.AddRange(newContacts.Select(c => c.ExternalId), out _, out _);
        newContacts.ForEach(InvokeContactPictureUpdated);
    }

    private async Task ConfigureSelrodexUserIdsAsync(List<Contact> contactList,
        CancellationToken token)
    {
        // Contacts with a blank UserId are mapped by ExternalId. Mappings that match no contact
        // are ignored, and nothing changes if the token was cancelled.
        var needsUserMapping = contactList.Where(c => string.IsNullOrWhiteSpace(c.UserId)).Select(s => s.ExternalId).ToList();
        if (needsUserMapping.Count > 0)
        {
            var idMappings = await userService.GetUserIdsFromExternalIdsAsync(ExternalIdType.Microsoft, needsUserMapping, token);
            if (!token.IsCancellationRequested)
            {
                foreach (var lmm in idMappings)
                {
                    var c = contactList.Find(c => c.ExternalId == lmm.ExternalId);
                    if(c!=null)
                    {
                        c.UserId = lmm.UserId;
                    }
                }
            }
        }
    }

    private async Task ConfigureAcsIdsAsync(IEnumerable<Contact> contactList,
        CancellationToken cancellationToken)
    {
        // Only contacts with a UserId but no AcsId are looked up. Each result sets the AcsId on
        // the first contact with that UserId.
        var needsAcsId = contactList.Where(c => string.IsNullOrWhiteSpace(c.AcsId) && !string.IsNullOrWhiteSpace(c.UserId)).Select(s => s.UserId).ToList();
        if (needsAcsId.Count > 0)
        {
            var idMappings = await acsAccessTokenService.GetAcsUserIdsAsync(needsAcsId, !IsUserReadAllEnabled, cancellationToken);
            if (!cancellationToken.IsCancellationRequested)
            {
                foreach (var acsUser in idMappings)
                {
                    var c = contactList.FirstOrDefault(c => c.UserId == acsUser.UserId);
                    if (c != null)
                    {
                        c.AcsId = acsUser.AcsId;
                    }
                }
            }
        }
    }

    private async Task LoadTeamContactIdsAsync(CancellationToken cancellationToken)
    {
        // With no team ids the filter is left as it is, which is null after ClearContacts. A null
        // provider result becomes an empty list.
        if (authService.User.TeamExternalIds.Count > 0)
        {
            var library1Ids = await graphGroupsProvider.GetUserIdsForGroupsAsync(authService.User.TeamExternalIds, cancellationToken);
            _teamGraphUserIds = library1Ids ?? new List<string>();
        }
    }

    private async Task LoadGroupContactsAsync(CancellationToken cancellationToken)
    {
        if (authService.User == null) { return; }
        // Group contacts are loaded only when the GroupContacts feature is enabled.
        bool contactGroupsEnabled = await appConfigurationService.IsEnabledAsync("GroupContacts");
        var groupIds = authService.User.VisibleGroups;

        if (contactGroupsEnabled && groupIds.Count > 0)
        {
            foreach (var groupId in groupIds)
            {
                var group = await appConfigurationService.GetGroupByExternalIdAsync(groupId);
                if (group != null)
                {
                    var contactGroup = new ContactGroup { ExternalId = groupId, Name = group.DisplayName };
                    // A null response is treated as a group with no users.
                    var users = (await graphGroupsProvider.GetUsersForGroupAsync(groupId, cancellationToken))?.Value;

                    if (_teamGraphUserIds != null && users != null)
                    {
                        users = users.IntersectBy(_teamGraphUserIds, user => user.Id);
                    }


                    // Groups left with no users after filtering are not added to ContactGroups.
                    if (users != null && users.Count() > 0)
                    {
                        contactGroup.ContactIds = users.Select(user => user.Id).ToList();

                        // Only group members with no contact whose UserId equals their Graph id
                        // are created. The user service mapping is preferred and the Graph user is
                        // the fallback.
                        var graphUsersToCreate = users.Where(user => !AllContacts!.Any(contact => contact.UserId == user.Id)).ToList();
                        var userIds = graphUsersToCreate.Select(user => user.Id).ToList();
                        var userMapping = await userService.GetUsersAsync(userIds, [], cancellationToken:cancellationToken);
                        List<Contact> contactsToCreate = [];

                        foreach (var graphUser in graphUsersToCreate)
                        {
                            var mappedUser = userMapping.Find(user => user.ExternalObjectId == graphUser.Id);
                            if (mappedUser != null)
                            {
                                contactsToCreate.Add(mappedUser.ToContact());
                            }
                            else
                            {
                                contactsToCreate.Add(GraphContactsProvider.CreateContactFromUser(graphUser));
                            }
                        }
                        AllContacts!.AddRange(contactsToCreate, out _, out _);
                        ContactGroups.Add(contactGroup);
                    }
                }
                else
                {
                    logger.LogError("LoadGroupContactsAsync: Could not find group with external id {GroupId}", groupId);
                }
            }
        }
    }

    protected override async Task LoadContactDetailsAsync(IEnumerable<Contact> contacts, CancellationToken cancellationToken)
    {
        // ACS ids are assigned before the base class loads the remaining details.
        await ConfigureAcsIdsAsync(contacts, cancellationToken);
        await base.LoadContactDetailsAsync(contacts, cancellationToken);
    }

    private void LoadFavouritesDetails(List<UserMappingModel> users)
    {
        // Entries with an Id become contacts directly. Entries with only an ExternalObjectId flag
        // a matching existing contact, or are queued for a Graph lookup.
        var favContacts = users.Where(u=>!string.IsNullOrEmpty(u.Id)).Select(u=>u.ToContact()).ToList();
        AddFavoritedContactsToAllContacts(favContacts);

        foreach (var externalObjectId in users.Where(u => string.IsNullOrEmpty(u.Id) && !string.IsNullOrEmpty(u.ExternalObjectId)).Select(u => u.ExternalObjectId))
        {
            var contact = AllContacts.FirstOrDefault(contact => contact.ExternalId == externalObjectId);
            if (contact != null)
            {
                contact.IsFavorite = true;
                FavoriteIds.Add(externalObjectId);
            }
            else
            {
                _favouriteContactRequests.Enqueue(externalObjectId);
                ProcessFavouriteRequests();
            }
        }
    }
        
    /// <summary>
    /// Does nothing without User.Read.All. Results go through the captured context, so AllContacts
    /// is changed on that context's thread.
    /// </summary>
    private async Task LoadFavoritesInfoAsync(HashSet<string> externalIds)
    {
        var cancellationToken = _cancellationTokenLogin.Token;
        if (IsUserReadAllEnabled)
        {
            var favContacts = await graphContactsProvider.LoadInfoForExternalIdsAsync(externalIds, cancellationToken);
            if (!cancellationToken.IsCancellationRequested)
            {
                if (_syncContext != null)
                {
                    _syncContext.Post(_ => AddFavoritedContactsToAllContacts(favContacts), null);
                }
                else
                {
                    AddFavoritedContactsToAllContacts(favContacts);
                }
            }
        }
    }

    private void ProcessFavouriteRequests()
    {
        if (!_processingFavouriteRequests && !_favouriteContactRequests.IsEmpty)
        {
            // Runs the drain on the thread pool without awaiting it.
            _ = Task.Run(ProcessFavouriteRequestsAsync);
        }
    }

    /// <summary>
    /// Without User.Read.All the queue is left intact, for a retry when identities change. Batches
    /// are capped at MaxBatchSize; with a cap of 20 and 45 queued, lookups take 20, 20 and 5. The
    /// outer loop picks up ids queued during an await.
    /// </summary>
    private async Task ProcessFavouriteRequestsAsync()
    {
        if (IsUserReadAllEnabled)
        {
            try
            {
                _processingFavouriteRequests = true;
                do
                {
                    HashSet<string> externalIds = new();
                    while (externalIds.Count < graphContactsProvider.MaxBatchSize && !_favouriteContactRequests.IsEmpty)
                    {
                        // Null or empty ids are dequeued and dropped.
                        if (_favouriteContactRequests.TryDequeue(out var externalId) && !string.IsNullOrEmpty(externalId))
                        {
                            externalIds.Add(externalId);
                        }
                    }

                    if (externalIds.Count > 0)
                    {
                        await LoadFavoritesInfoAsync(externalIds);
                    }
                } while (!_favouriteContactRequests.IsEmpty);
            }
            finally
            {
                // Reset even if a lookup throws, so later requests can start a new drain.
                _processingFavouriteRequests = false;
            }
        }
    }

    private void ClearContacts()
    {
        _teamGraphUserIds = null;
        _visibleGroupIds = [];
        FavoriteIds.Clear();
        AllContacts.Clear();
        ContactGroups.Clear();
        // Sends ContactsUnloaded with the now-empty collection.
        MessengerService.Send(new ContactsMessage(ContactsMessageType.ContactsUnloaded, AllContacts));
    }

    private void UpdateIsDirectorySearchEnabled()
    {
        // Needs both the scope and the setting. Missing settings count as disabled.
        IsDirectorySearchEnabled = IsUserReadAllEnabled && (appConfigurationService.EffectiveSettings?.DirectorySearchEnabled?.EffectiveValue ?? false);
    }
}
