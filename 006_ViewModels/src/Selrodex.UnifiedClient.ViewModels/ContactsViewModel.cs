using System.Collections.Specialized;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels
{
    /// <summary>Builds the favourites, groups and search results of the contacts view from the contacts service.</summary>
    public partial class ContactsViewModel
    {
        /// <summary>Reloads favourites and groups from the contacts the service knows, keeping those that match the search term and group filter.</summary>
        private void ReloadFilteredContacts()
        {
            Favourites = mapper.Map<List<ContactDM>>(contactsService.GetFavoriteContacts().Where(IsFilteredContact).ToList());
            ContactGroups = contactsService.ContactGroups.Select(group => new ContactGroupDM
            {
                ExternalId = group.ExternalId,
                Name = group.Name,
                Contacts = mapper.Map<List<ContactDM>>(contactsService.GetContactsByGroupId(group.ExternalId).Where(IsFilteredContact).ToList())
            }).ToList();
            FilteredGroups = ContactGroups.Where(group => FilteredGroupIds.Contains(group.ExternalId)).ToList();
        }

        /// <summary>Turns the contact ids a search returned into the search results, replacing them or adding a further page.</summary>
        private void ProcessSearchContactList(List<string>? contactIds, bool appendResults)
        {
            var contacts = mapper.Map<List<ContactDM>>(contactsService.GetContactsByExternalIds(contactIds ?? new List<string>()).Where(IsNotCurrentUser).ToList());
            ContactSearchResults = appendResults ? ContactSearchResults.Concat(contacts).ToList() : contacts;
        }

        private void HandleFavoriteIds_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => ReloadFilteredContacts();

        private void HandleContactGroups_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => ReloadFilteredContacts();
    }
}
