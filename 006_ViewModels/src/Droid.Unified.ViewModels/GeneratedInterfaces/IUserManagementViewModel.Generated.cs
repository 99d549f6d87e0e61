/*
 * Declares a paged user list view model with settable search text, sort keys, page size, page and
 * division id. It has read-only values for the total, the users, the active count and the license
 * count, plus an async initialize command and an async per-user toggle command.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using System.ComponentModel;
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.ViewModels;

public partial interface IUserManagementViewModel : IViewModelBase, INotifyPropertyChanged
{
    string Search { get; set; }
    ObservableCollection<string> OrderBy { get; set; }
    int PageSize { get; set; }
    int Page { get; set; }
    int TotalCount { get; }
    ObservableCollection<UserSearchResultDM> Users { get; }
    int ActiveUserCount { get; }
    int AvailableLicenseCount { get; }
    /// <summary>
    /// Each division is a pair of strings; the selection is held separately in SelectedDivisionId.
    /// </summary>
    ObservableCollection<KeyValuePair<string, string>> SupportedDivisions { get; }
    string SelectedDivisionId { get; set; }
    IAsyncRelayCommand InitializeCommand { get; }
    IAsyncRelayCommand<UserSearchResultDM> ToggleUserStateCommand { get; }
}
