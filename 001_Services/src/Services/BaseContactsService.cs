/*
 * Holds the shared in-memory contact state (all known contacts, favorite ids and contact groups)
 * and answers lookups over it, while derived classes supply searching and the public favorite
 * entry points. Lookups scan AllContacts one item at a time. Favorites are changed locally first
 * and then sent to the user service. The constructor subscribes to group configuration changes and
 * image messages. Group display names and profile pictures are then written into the existing
 * objects, and listeners are told through ContactPictureUpdated or a ContactGroups property
 * change.
 */
using Selrodex.CommunicationsApi.ACS.RazorLib;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.Contacts;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Utility.Models;
using Group = Selrodex.UnifiedClient.Services.Models.Group;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using Selrodex.UnifiedClient.Utility.Extensions;

namespace Selrodex.UnifiedClient.Services;

public abstract partial class BaseContactsService : ServiceBase<ContactsNotificationCode>, IContactsService
{
    protected readonly IImageService imageService;
    protected readonly IUserService userService;
    protected readonly IAuthService authService;
    protected readonly IAppConfigurationService appConfigurationService;
    protected readonly ILogger logger;

    /// <summary>
    /// The InvariantCulture comparer is case-sensitive, so "Ab" and "ab" count as different
    /// favorite ids; the TryAdd result on this collection decides whether AddFavouriteAsync goes
    /// ahead.
    /// </summary>
    [ObservableProperty]
    private UniqueObservableCollection<string> favoriteIds = new(StringComparer.InvariantCulture);

    [ObservableProperty]
    private ObservableCollection<ContactGroup> contactGroups = [];

    /// <summary>
    /// Contacts in this collection are compared with ContactExternalIdComparer rather than by
    /// reference.
    /// </summary>
    [ObservableProperty]
    private UniqueObservableCollection<Contact> allContacts = new(new ContactExternalIdComparer());

    [ObservableProperty]
    private ContactsServiceState state;

    public event EventHandler<Contact>? ContactPictureUpdated;
    public event EventHandler? ContactDetailsLoaded;

    public virtual bool IsDirectorySearchEnabled => false;

    protected BaseContactsService(IImageService imageService, IUserService userService, IAuthService authService, IAppConfigurationService appConfigurationService, ILogger logger, IBaseServices baseServices) : base(baseServices)
    {
        this.imageService = imageService;
        this.userService = userService;
        this.authService = authService;
        this.appConfigurationService = appConfigurationService;
        this.logger = logger;

        // Whenever the configured Groups setting changes, HandleGroupsChanged renames the matching
        // contact groups.
        appConfigurationService.RegisterPropertyChangedCallback(s => s.Groups, HandleGroupsChanged);
        // Profile picture results arrive as messages and are applied to loaded contacts by
        // HandleImageMessage.
        MessengerService.Register<ImageMessage>(this, HandleImageMessage);
    }

    public abstract Task<List<string>> SearchUsersAsync(string searchText, bool directorySearch, IEnumerable<string> filteredGroupIds);
    public abstract Task<List<string>> SearchUsersNextPageAsync();
    public abstract void CancelSearch();

    public Contact? FindContactById(string id)
    {
        // The identifier kind decides which field is compared: a Teams user id is matched only
        // against ExternalId, a communication user id only against AcsId, and any other kind
        // against either; the first matching contact wins.
        var identifierType = CommunicationIdentifier.Parse(id).Kind;
        Func<Contact, bool> predicate = contact =>
        {
            return identifierType switch
            {
                CommunicationIdentifierKind.MicrosoftTeamsUser => string.Equals(contact.ExternalId, id),
                CommunicationIdentifierKind.CommunicationUser => string.Equals(contact.AcsId, id),
                _ => string.Equals(contact.ExternalId, id) || string.Equals(contact.AcsId, id),
            };
        };
        return AllContacts.FirstOrDefault(predicate);
    }

    public Contact? FindContactByUsername(string username)
    {
        Contact? result = null;
        // A null, empty or blank username returns null without scanning; otherwise the principal
        // name is compared ignoring case.
        if (!string.IsNullOrWhiteSpace(username))
        {
            result = AllContacts.FirstOrDefault(p => p.UserPrincipalName.Equals(username, StringComparison.OrdinalIgnoreCase));
        }
        return result;
    }

    public Contact? FindContactByUserId(string userId)
    {
        Contact? result = null;

        // Unlike the username lookup, UserId is compared exactly, with case significant.
        if (!string.IsNullOrWhiteSpace(userId))
        {
            result = AllContacts.FirstOrDefault(p => p.UserId == userId);
        }

        return result;
    }

    public List<Contact> GetFavoriteContacts() => GetContactsByExternalIds(FavoriteIds);

    public List<Contact> GetContactsByGroupId(string groupId)
    {
        var group = ContactGroups.FirstOrDefault(group => group.ExternalId == groupId);

        // An unknown group id yields an empty list rather than null.
        if (group is null)
        {
            return [];
        }

        return GetContactsByExternalIds(group.ContactIds);
    }

    public List<Contact> GetContactsByExternalIds(IEnumerable<string> ids)
    {
        // Only ids with a loaded contact appear in the result, repeated ids do not repeat
        // contacts, and the list is sorted by Name; ids is enumerated once per contact.
        return AllContacts.Where(contact => ids.Contains(contact.ExternalId)).OrderBy(contact => contact.Name).ToList();
    }

    public abstract Task<bool> AddFavouriteAsync(string externalId);

    /// <summary>
    /// Does the favorite work for a caller-supplied token and reports whether the favorite was
    /// added.
    /// </summary>
    protected async Task<bool> AddFavouriteAsync(string externalId, CancellationToken token)
    {
        bool added = false;
        var contact = AllContacts.FirstOrDefault(c => c.ExternalId == externalId);

        // Fails, logs and skips the remote call when the contact is not loaded or the id is
        // already a favorite. The local list and flag are changed before the remote call is
        // awaited, so an exception from that call leaves them changed and propagates to the
        // caller.
        if (contact is not null && FavoriteIds.TryAdd(externalId))
        {
            contact.IsFavorite = true;
            added = true;
            await userService.AddFavoritesAsync([externalId], token);
        }
        else
        {
            logger.LogError("AddFavouriteAsync: Failed to add favorite.");
        }

        return added;
    }


    public abstract Task<bool> RemoveFavouriteAsync(string externalId);

    protected async Task<bool> RemoveFavouriteAsync(string externalId, CancellationToken token)
    {
        bool removed = false;
        var contact = AllContacts.FirstOrDefault(c => c.ExternalId == externalId);

        // Mirrors AddFavouriteAsync: the contact must be loaded and currently a favorite, and
        // local state is cleared before the remote removal is awaited.
        if (contact is not null && FavoriteIds.Remove(externalId))
        {
            contact.IsFavorite = false;
            removed = true;
            await userService.RemoveFavoritesAsync([externalId], token);
        }
        else
        {
            logger.LogError("RemoveFavouriteAsync: Failed to remove favorite.");
        }

        return removed;
    }

    /// <summary>
    /// The default runs synchronously: each picture is looked up by principal name, then
    /// ContactDetailsLoaded is raised once after the whole batch, so overrides that load more
    /// details should keep that order.
    /// </summary>
    protected virtual Task LoadContactDetailsAsync(IEnumerable<Contact> contacts, CancellationToken cancellationToken)
    {
        foreach (Contact contact in contacts)
        {
            contact.ProfilePicture = imageService.GetContactProfilePicture(contact.UserPrincipalName);
        }
        ContactDetailsLoaded?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Lets derived classes raise ContactPictureUpdated, since a C# event can only be invoked from
    /// the class that declares it.
    /// </summary>
    protected void InvokeContactPictureUpdated(Contact contact)
    {
        ContactPictureUpdated?.Invoke(this, contact);
    }

    private void HandleImageMessage(object sender, ImageMessage message)
    {
        // Only GotProfilePicture messages are handled. Every contact whose non-empty principal
        // name equals the image id gets the image and its own ContactPictureUpdated event.
        if (message.Type == ImageMessageType.GotProfilePicture)
        {
            foreach (Contact contact in AllContacts)
            {
                if (!string.IsNullOrEmpty(contact.UserPrincipalName) && contact.UserPrincipalName == message.Item.Id)
                {
                    contact.ProfilePicture = message.Item.Image;

                    ContactPictureUpdated?.Invoke(this, contact);
                }
            }
        }
    }

    private void HandleGroupsChanged()
    {
        //Update the display names of the groups in our contacts groups.
        foreach (var contactGroup in ContactGroups)
        {
            // Config groups are matched by ExternalGroupId; a contact group with no match keeps
            // its current name.
            var group = appConfigurationService.Groups.FirstOrDefault(g => g.ExternalGroupId == contactGroup.ExternalId);

            if (group is not null)
            {
                contactGroup.Name = group.DisplayName;
            }
        }
        //Tell our view models something has changed.
        OnPropertyChanged(nameof(ContactGroups));
    }
}
