using Selrodex.UnifiedClient.Services.Models.Contacts;
using Selrodex.UnifiedClient.Utility.Models;
using Selrodex.UnifiedClient.Utility.Notification;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services;

/// <summary>
/// A service that handles syncing contacts from the identity provider to the local data store as well as processing inputs that validate contact ids and search the contacts.
/// </summary>
public interface IContactsService : IServiceBase, INotifyPropertyChanged, INotificationRaiser<ContactsNotificationCode>
{
    ContactsServiceState State { get; }

    /// <summary>
    /// Whether this contact source supports a directory search or only searching loaded contacts.
    /// </summary>
    bool IsDirectorySearchEnabled { get; }

    /// <summary>
    /// Set of exteral ids of contacts that are the user's favourites.
    /// </summary>
    UniqueObservableCollection<string> FavoriteIds { get; }

    /// <summary>
    /// The list of ContactGroup that are loaded from the identity provider.
    /// </summary>
    ObservableCollection<ContactGroup> ContactGroups { get; }

    /// <summary>
    /// The list of Contact that are loaded from the identity provider.
    /// </summary>
    UniqueObservableCollection<Contact> AllContacts { get; }

    /// <summary>
    /// Find a contact by its external ID.
    /// </summary>
    /// <param name="id"></param>
    /// <returns>null if a contact with the given ID cannot be found.</returns>
    Contact FindContactById(string id);

    /// <summary>
    /// Find a contact by its username, that being an email address or phone number.
    /// </summary>
    /// <param name="username"></param>
    /// <returns>null if a contact with the given username cannot be found.</returns>
    Contact FindContactByUsername(string username);

    /// <summary>
    /// Find a contact by its User ID.
    /// </summary>
    /// <param name="userId"></param>
    /// <returns>null if a contact with the given User ID cannot be found.</returns>
    Contact FindContactByUserId(string userId);

    /// <summary>
    /// Get a list of contacts that are favourited.
    /// </summary>
    /// <returns></returns>
    List<Contact> GetFavoriteContacts();

    /// <summary>
    /// Get a list of contacts that are in a specified group
    /// </summary>
    /// <param name="groupId"></param>
    /// <returns></returns>
    List<Contact> GetContactsByGroupId(string groupId);

    /// <summary>
    /// Get a list of contacts matching the list of ids.
    /// Ids that are not matched will be omitted from the
    /// result.
    /// </summary>
    /// <param name="ids">External ids</param>
    /// <returns></returns>
    List<Contact> GetContactsByExternalIds(IEnumerable<string> ids);

    /// <summary>
    /// Searches for users.
    /// </summary>
    /// <param name="searchText">Search text used to query.</param>
    /// <param name="directorySearch">Whether this source is doing a directory search or only searching loaded contacts.</param>
    /// <param name="filteredGroupIds">If non-empty, this enumerable defines the groups to filter by.</param>
    /// <returns>List of found contact IDs. Empty if there was no search or nothing was found.</returns>
    Task<List<string>> SearchUsersAsync(string searchText, bool directorySearch, IEnumerable<string> filteredGroupIds);

    /// <summary>
    /// Starts the next search page
    /// </summary>
    /// <returns></returns>
    Task<List<string>> SearchUsersNextPageAsync();

    /// <summary>
    /// Cancels the search if working.
    /// </summary>
    void CancelSearch();

    /// <summary>
    /// Adds a channel to the user's favourites.
    /// </summary>
    /// <param name="externalId"></param>
    /// <returns></returns>
    Task<bool> AddFavouriteAsync(string externalId);

    /// <summary>
    /// Removes a channel from the user's favourites. 
    /// </summary>
    /// <param name="externalId"></param>
    /// <returns></returns>
    Task<bool> RemoveFavouriteAsync(string externalId);

    event EventHandler<Contact> ContactPictureUpdated;
    event EventHandler ContactDetailsLoaded;
}
