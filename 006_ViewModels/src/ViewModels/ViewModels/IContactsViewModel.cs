/*
 * Contacts view model contract: search results, favourites, contact groups and a filtered group
 * view, with loading, busy and paging state. Search text goes in SearchTerm and SearchCommand runs
 * the search. SearchGetNextPageAsync and MorePagesInSearch cover further pages, and the method
 * returns a bool. FilteredGroupIds and FilteredGroups are both settable, and
 * UpdateFilteredGroupsAsync is a separate awaitable step. Notifications use
 * ContactsNotificationCodeDM.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IContactsViewModel : IViewModelBase, INotificationRaiser<ContactsNotificationCodeDM>
{
    #region Properties

    ContactsState ContactsState { get; }

    List<ContactDM> ContactSearchResults { get; }

    List<ContactDM> Favourites { get; }

    List<ContactGroupDM> ContactGroups { get; }

    IEnumerable<string> FilteredGroupIds { get; set; }

    List<ContactGroupDM> FilteredGroups { get; set; }

    bool DirectorySearchEnabled { get; }

    bool IsLoadingFavourites { get; }

    string SearchTerm { get; set; }

    bool IsGlobalSearchBusy { get; }

    string StartChatThreadId { get; }

    bool TeamsAdHocCallingEnabled { get; }

    bool MorePagesInSearch { get; }

    bool IsFlatContactsList { get; }

    bool IsDirectorySearch { get; set; }

    #endregion

    #region Commands

    /// <summary>
    /// This command takes a string, while ToggleFavouriteCommand takes a whole ContactDM.
    /// </summary>
    IAsyncRelayCommand<string> StartChatWithUserCommand { get; }

    IAsyncRelayCommand<ContactDM> ToggleFavouriteCommand { get; }

    IAsyncRelayCommand SearchCommand { get; }

    #endregion

    #region Methods
    Task<bool> SearchGetNextPageAsync();

    Task UpdateFilteredGroupsAsync();
    #endregion
}
