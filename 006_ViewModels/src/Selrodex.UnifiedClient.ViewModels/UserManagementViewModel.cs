/*
 * Drives a paged user list with a division filter and an activation toggle. Changing the search
 * text, sort keys, page size, page or selected division re-runs ReloadCommand, which queries
 * IUserManagementService and rebuilds Users from the results. Divisions come from the service:
 * InitializeAsync asks it to reload them, and the callback registered in the constructor turns
 * them into SupportedDivisions and keeps the selection valid. Active-user and license counts,
 * linked to the service through Bind, decide whether an inactive user may be activated. Dispose
 * removes the Divisions callback.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Services;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Models;
using MudBlazor;
using System.Collections.Generic;
using System;

namespace Selrodex.UnifiedClient.ViewModels;

public partial class UserManagementViewModel : ViewModelBase, IUserManagementViewModel
{
    private readonly IUserManagementService _userManagementService;
    private readonly IImageService _imageService;
    /// <summary>
    /// Set by the first Dispose call so that later calls return at once.
    /// </summary>
    private bool _disposed;

    public UserManagementViewModel(IUserManagementService userManagementService, IImageService imageService)
    {
        _userManagementService = userManagementService;
        _imageService = imageService;
        // Runs OnDivisionsChanged whenever the service reports a new Divisions value; Dispose
        // removes the same handler, so both calls must name the same method.
        _userManagementService.RegisterPropertyChangedCallback(nameof(IUserManagementService.Divisions), OnDivisionsChanged);
        this.Bind(vm => vm.ActiveUserCount, _userManagementService, s => s.ActiveUserCount, BindingMode.OneWayToSource);
        this.Bind(vm => vm.AvailableLicenseCount, _userManagementService, s => s.AvailableLicenseCount, BindingMode.OneWayToSource);
        this.Bind(vm => vm.SelectedDivisionId, _userManagementService, s => s.SelectedDivisionId, BindingMode.TwoWay);
    }

    public void Dispose()
    {
        Dispose(true);

        // Suppress finalization.
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }

        if (disposing)
        {
            // Unhooks the Divisions callback so the service stops calling into this view model
            // after disposal.
            _userManagementService.RemovePropertyChangedCallback(nameof(IUserManagementService.Divisions), OnDivisionsChanged);
        }

        _disposed = true;
    }

    public void OnDivisionsChanged()
    {
        // Keys are each division's EffectiveId and values its Name, so the selection is matched
        // against EffectiveId.
        SupportedDivisions = new ObservableCollection<KeyValuePair<string, string>>(_userManagementService.Divisions.Select(x => new KeyValuePair<string, string>(x.EffectiveId, x.Name)));

        // If the current id is no longer offered, fall back to the first division, or to empty
        // when there are none; e.g. divisions with ids "a" and "b" and a selection of "c" give
        // "a". The new value fires OnSelectedDivisionIdChanged and so a reload.
        if (!SupportedDivisions.ToList().Exists(x => x.Key == SelectedDivisionId))
        {
            SelectedDivisionId = SupportedDivisions.Count > 0 ? SupportedDivisions[0].Key?? string.Empty : string.Empty;
        }
    }

    /// <summary>
    /// TotalCount comes from the last search; the two counts below are linked to the service and
    /// feed CanToggleState.
    /// </summary>
    [ObservableProperty] private int _totalCount;
    [ObservableProperty] private int _activeUserCount;
    [ObservableProperty] private int _availableLicenseCount;

    [RelayCommand]
    private async Task ReloadAsync()
    {
        // Pages are 1-based; a page below 1 returns before IsBusy is set, leaving the current list
        // as it is.
        if (Page < 1)
        {
            return;
        }
  
        IsBusy = true;

        try
        {
            var viewModel = await _userManagementService.SearchAsync(SelectedDivisionId, Search, OrderBy, Page, PageSize);

            // A null result keeps the previous Users and TotalCount; the finally block still
            // clears IsBusy.
            if (viewModel is null)
            {
                return;
            }

            TotalCount = viewModel.TotalCount;

            // Users is replaced with a new collection rather than edited in place. Null Email and
            // UserPrincipalName become empty strings, the picture is looked up by that name, State
            // is true only for UserState.Active, role names are sorted and group names keep the
            // service's order.
            Users = new ObservableCollection<UserSearchResultDM>(viewModel.Values.Select(x => new UserSearchResultDM
            {
                Contact = new ContactDM()
                {
                    UserId = x.UserInfo.Id,
                    ExternalId = x.UserInfo.ExternalObjectId,
                    Name = x.UserInfo.Name,
                    DisplayName = x.UserInfo.DisplayName,
                    GivenName = x.UserInfo.GivenName,
                    SurName = x.UserInfo.Surname,
                    Email = x.UserInfo.Email ?? string.Empty,
                    UserPrincipalName = x.UserInfo.UserPrincipalName ?? string.Empty,
                    ProfilePicture = _imageService.GetContactProfilePicture(x.UserInfo.UserPrincipalName ?? string.Empty),
                },
                State = x.UserInfo.State is UserState.Active,
                Roles = x.UserInfo.Roles.Select(a => a.Name).OrderBy(c => c).ToList(),
                Groups = x.Groups.Select(e => e.DisplayName).ToList(),
                UserType = GetUserType(x.UserInfo.UserType),
                LastActivityTime = x.UserInfo.LastActivityTime,
            }));
        }
        finally
        {
            // Runs on every exit, including an exception from SearchAsync, which still propagates
            // to the caller.
            IsBusy = false;
        }
    }

    [ObservableProperty] private string _search = string.Empty;
    [ObservableProperty] private ObservableCollection<string> _orderBy = new();
    [ObservableProperty] private int _pageSize = 10;
    [ObservableProperty] private int _page = 1;
    [ObservableProperty] private ObservableCollection<UserSearchResultDM> _users = new();
    [ObservableProperty] private ObservableCollection<KeyValuePair<string, string>> _supportedDivisions = new();
    [ObservableProperty] private string _selectedDivisionId = string.Empty;

    [RelayCommand]
    private async Task InitializeAsync()
    {
        // Only reloads the service's divisions; if that changes Divisions, OnDivisionsChanged
        // updates the list and, through the selection, the users.
        await _userManagementService.ReloadDivisions();
    }

    [RelayCommand(CanExecute = nameof(CanToggleState))]
    private async Task ToggleUserStateAsync(UserSearchResultDM user)
    {
        // Requests the opposite of the shown state; a user without a Contact is sent with an empty
        // id.
        var result = await _userManagementService.UpdateUserAsync(new UserUpdateRequest
        {
            Id = user.Contact?.UserId ?? string.Empty,
            State = user.State ? UserState.Inactive : UserState.Active
        });

        // The local flag follows only the state the service returns, so a null result leaves the
        // row unchanged.
        if (result is not null)
        {
            user.State = result.State is UserState.Active;
        }
    }

    private string GetUserType(UserType userType)
    {
        // Maps each known type to its localized label; any other value shows Strings.Unknown.
        var result = userType switch
        {
            UserType.ExternalGuest => Strings.ExternalGuest,
            UserType.ExternalUser => Strings.ExternalUser,
            UserType.InternalGuest => Strings.InternalGuest,
            UserType.InternalUser => Strings.InternalUser,
            _ => Strings.Unknown
        };

        return result;
    }

    private bool CanToggleState(UserSearchResultDM user)
    {
        // Deactivating is always allowed; activating needs a free license, e.g. 5 active users
        // with 5 licenses block it, while 4 with 5 allow it.
        return user.State || ActiveUserCount < AvailableLicenseCount;
    }

    /// <summary>
    /// These partial handlers come from the ObservableProperty generator and run only when a new
    /// value differs from the old one; replacing OrderBy triggers a reload, editing its items does
    /// not.
    /// </summary>
    partial void OnSearchChanged(string value)
    {
        ReloadCommand.Execute(null);
    }

    partial void OnOrderByChanged(ObservableCollection<string> value)
    {
        ReloadCommand.Execute(null);
    }

    partial void OnPageSizeChanged(int value)
    {
        ReloadCommand.Execute(null);
    }

    partial void OnPageChanged(int value)
    {
        ReloadCommand.Execute(null);
    }

    partial void OnSelectedDivisionIdChanged(string value)
    {
        ReloadCommand.Execute(null);
    }
}
