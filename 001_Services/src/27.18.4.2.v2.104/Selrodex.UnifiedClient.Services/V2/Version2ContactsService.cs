/*
 * Keeps the base contacts service's collections in step with a contacts API: a configured message
 * selecting V2 loads favourites and then visible groups, and one selecting another type cancels
 * work and clears everything. Each search cancels the previous search token, stores the next-page
 * link and merges returned contacts into AllContacts and FavoriteIds. Favourite changes reuse the
 * token of the configured session, so they fail while none exists. Directory search is gated by a
 * flag taken from effective settings.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.AppConfiguration;
using Selrodex.UnifiedClient.Services.Models.Contacts;
using Selrodex.UnifiedClient.Utility.Extensions;
using Microsoft.Extensions.Logging;

namespace Selrodex.UnifiedClient.Services;

/// <summary>
/// Manages contacts through the version 2 contacts API.
/// </summary>
public partial class Version2ContactsService : BaseContactsService, IVersion2ContactsService
{
    private readonly IContactsApiProvider _contactsProvider;
    /// <summary>
    /// Records whether the last configured message selected V2, so a repeated message of the same
    /// type does nothing.
    /// </summary>
    private bool _configured;

    /// <summary>
    /// Link from the most recent search result; each new search overwrites it, and a result with no
    /// next page sets it to null.
    /// </summary>
    private string? _nextPageUrl;
    private CancellationTokenSource? _searchCts;
    /// <summary>
    /// Exists from activation until deactivation; favourites loading and the add and remove
    /// favourite calls use its token.
    /// </summary>
    private CancellationTokenSource? _configuredCts;

    /// <summary>
    /// Generated observable property, set from effective settings in
    /// UpdateIsDirectorySearchEnabled; it stays false until that callback runs.
    /// </summary>
    [ObservableProperty] private bool isDirectorySearchEnabled;

    /// <summary>
    /// Initializes a new instance of the Version2ContactsService class.
    /// </summary>
    public Version2ContactsService(
        IContactsApiProvider contactsProvider,
        IImageService imageService,
        IUserService userService,
        IAuthService authService,
        IAppConfigurationService appConfigurationService,
        ILogger<Version2ContactsService> logger,
        IBaseServices baseServices)
        : base(imageService, userService, authService, appConfigurationService, logger, baseServices)
    {
        _contactsProvider = contactsProvider;

        appConfigurationService.RegisterPropertyChangedCallback(
            s => s.EffectiveSettings,
            UpdateIsDirectorySearchEnabled);

        MessengerService.Register<ContactsServiceConfiguredMessage>(
            this,
            HandleContactsServiceConfiguredMessage);
    }

    /// <summary>
    /// Acts only when the V2 state flips: activation creates a fresh session token before loading
    /// favourites and groups; deactivation cancels both tokens and empties the collections.
    /// </summary>
    private async void HandleContactsServiceConfiguredMessage(
        object o,
        ContactsServiceConfiguredMessage message)
    {
        var configured = message.Type == ContactsServiceType.V2;

        if (_configured != configured)
        {
            _configured = configured;

            if (_configured)
            {
                // Cancels any leftover source so only one session token is live.
                CancelConfigured();
                _configuredCts = new CancellationTokenSource();

                await LoadAllFavoritesAsync(_configuredCts.Token);
                await LoadVisibleGroupsAsync();
            }
            else
            {
                CancelSearch();
                CancelConfigured();
                ClearContacts();
            }
        }
    }

    /// <summary>
    /// Cancels, disposes and nulls the search token, so a second call does nothing.
    /// </summary>
    public override void CancelSearch()
    {
        if (_searchCts != null)
        {
            _searchCts.Cancel();
            _searchCts.Dispose();
            _searchCts = null;
        }
    }

    public override async Task<List<string>?> SearchUsersAsync(
        string? searchText,
        bool directorySearch,
        IEnumerable<string> filteredGroupIds)
    {
        // Only directory searches are refused while the flag is off; plain searches always go
        // ahead.
        if (directorySearch && !IsDirectorySearchEnabled)
        {
            logger.LogError("SearchUsersAsync: Directory search is disabled and cannot be performed.");
            return null;
        }

        // Starting a new search cancels the token of any search still running.
        CancelSearch();
        _searchCts = new CancellationTokenSource();

        var result = await _contactsProvider.QueryContactsAsync(
            new ContactsQueryFilter
            {
                Filter = searchText, DirectorySearch = directorySearch,
                GroupIds = filteredGroupIds
            },
            _searchCts.Token);

        _nextPageUrl = result?.NextPage;
        await AddOrUpdateContactsAsync(result?.Values, _searchCts.Token);

        // Ids come back in result order; a null result gives null.
        return result?.Values.Select(c => c.ExternalId).ToList();
    }

    public override async Task<List<string>?> SearchUsersNextPageAsync()
    {
        // The filter is rebuilt from the stored link, so paging always continues the latest
        // search.
        var filter = ContactsQueryFilter.FromNextPage(_nextPageUrl);

        // Checked against the current flag, so a directory search that was allowed on its first
        // page is refused later if the setting has since been turned off.
        if (filter?.DirectorySearch == true && !IsDirectorySearchEnabled)
        {
            logger.LogError("SearchUsersNextPageAsync: Directory search is disabled and cannot be performed.");
            return null;
        }

        CancelSearch();
        _searchCts = new CancellationTokenSource();

        // With no filter the previous search is still cancelled, and null is returned.
        if (filter != null)
        {
            var result = await _contactsProvider.QueryContactsAsync(filter, _searchCts.Token);

            _nextPageUrl = result?.NextPage;
            await AddOrUpdateContactsAsync(result?.Values, _searchCts.Token);

            return result?.Values.Select(c => c.ExternalId).ToList();
        }

        return null;
    }

    public override async Task<bool> AddFavouriteAsync(string externalId)
    {
        // Short-circuits to false without calling the base overload when no session token exists.
        return _configuredCts != null && await AddFavouriteAsync(externalId, _configuredCts.Token);
    }

    public override async Task<bool> RemoveFavouriteAsync(string externalId)
    {
        return _configuredCts != null && await RemoveFavouriteAsync(externalId, _configuredCts.Token);
    }

    #region private methods

    /// <summary>
    /// Null or empty input does nothing. Only newly added contacts raise an AllContacts change and
    /// get details loaded; ids of contacts flagged favourite are merged into FavoriteIds.
    /// </summary>
    private async Task AddOrUpdateContactsAsync(IEnumerable<Contact>? contacts, CancellationToken cancellationToken)
    {
        if (contacts?.Any() == true)
        {
            AllContacts.AddRange(contacts, out var addedContacts, out var updatedContacts);
            var newFavs = contacts.Where(c => c.IsFavorite).Select(c => c.ExternalId);
            FavoriteIds.AddRange(newFavs, out var addedFavs, out var removedFavs);

            if (addedContacts.Count > 0)
            {
                OnPropertyChanged(nameof(AllContacts));

                await LoadContactDetailsAsync(addedContacts, cancellationToken);
            }

            if (addedFavs.Count > 0)
            {
                OnPropertyChanged(nameof(FavoriteIds));
            }
        }
    }

    #endregion

    #region initialization

    /// <summary>
    /// Fetches favourites 50 per page, following next-page links until none is returned.
    /// </summary>
    private async Task LoadAllFavoritesAsync(CancellationToken token)
    {
        State = ContactsServiceState.GettingContacts;

        try
        {
            var filter = new ContactsQueryFilter
            {
                Favorites = true, PageSize = 50, DirectorySearch = IsDirectorySearchEnabled
            };

            do
            {
                var result = await _contactsProvider.QueryContactsAsync(filter, token);
                await AddOrUpdateContactsAsync(result?.Values, token);

                filter = ContactsQueryFilter.FromNextPage(result?.NextPage);
            } while (filter != null);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "LoadAllFavoritesAsync: Failed to load contacts");
        }
        finally
        {
            State = ContactsServiceState.Idle;
        }

        MessengerService.Send(new ContactsMessage(ContactsMessageType.ContactsLoaded, AllContacts));
    }

    /// <summary>
    /// Skipped without a signed-in user; groups are added only when the GroupContacts feature is
    /// enabled, and ids whose group lookup returns null are skipped.
    /// </summary>
    private async Task LoadVisibleGroupsAsync()
    {
        if (authService.User == null)
        {
            return;
        }

        var groupContactsEnabled = await appConfigurationService.IsEnabledAsync("GroupContacts");
        var visibleGroups = authService.User.VisibleGroups;

        if (groupContactsEnabled && visibleGroups.Count > 0)
        {
            foreach (var groupId in visibleGroups)
            {
                var group = await appConfigurationService.GetGroupByExternalIdAsync(groupId);

                if (group != null)
                {
                    ContactGroups.Add(new ContactGroup { ExternalId = groupId, Name = group.DisplayName });
                }
            }
        }
    }

    private void UpdateIsDirectorySearchEnabled()
    {
        // Missing settings at any level count as disabled.
        IsDirectorySearchEnabled = (appConfigurationService.EffectiveSettings?.DirectorySearchEnabled?.EffectiveValue ?? false);
    }

    private void CancelConfigured()
    {
        if (_configuredCts != null)
        {
            _configuredCts.Cancel();
            _configuredCts.Dispose();
            _configuredCts = null;
        }
    }

    private void ClearContacts()
    {
        FavoriteIds.Clear();
        AllContacts.Clear();
        ContactGroups.Clear();
        // ContactsUnloaded carries the now-empty collection.
        MessengerService.Send(new ContactsMessage(ContactsMessageType.ContactsUnloaded, AllContacts));
    }

    #endregion
}
