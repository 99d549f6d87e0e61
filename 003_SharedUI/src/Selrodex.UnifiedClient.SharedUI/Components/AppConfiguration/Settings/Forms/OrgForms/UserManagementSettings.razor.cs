/*
 * Code-behind for a MudBlazor user grid backed by an injected user-management view model. After
 * the first render it runs the view model's initialize command. Whenever the view model raises a
 * change for Users, the grid reloads its server data. The grid's server-data callback turns the
 * grid's sort and paging state into the view model's OrderBy, Page and PageSize, then returns the
 * view model's current Users and TotalCount. Dispose removes the Users callback that OnInitialized
 * registered.
 */
using System.Collections.ObjectModel;
using AsyncAwaitBestPractices;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.Utility.Extensions;
using MudBlazor;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Microsoft.Extensions.DependencyInjection;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Forms.OrgForms
{
    public partial class UserManagementSettings : NowComponent, IDisposable
    {
        #region Properties

        [Inject]
        private IUserManagementViewModel _viewModel { get; set; }

        [Inject]
        private IDialogService Dialog { get; set; }

        private MudDataGrid<UserSearchResultDM> _documentDataGrid = new();
        private MudTextField<string> _searchTextField = new();
        
        #endregion

        #region Initialization and Life-cycle

        protected override void OnInitialized()
        {
            InitializeTracking($"ida", new string[]
            {
                "userManagement"
            });
            SetBindingContext(_viewModel);

            StartProcessingBreakpointChanges();
            // Paired with the removal in Dispose, so a disposed component no longer gets Users
            // change callbacks.
            _viewModel.RegisterPropertyChangedCallback(nameof(IUserManagementViewModel.Users), OnUsersChangedAsync);
        }
        
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                // Guarded by firstRender, so initialization is requested only once per component
                // instance.
                _viewModel.InitializeCommand.Execute(null);
            }
        }

        public void Dispose()
        {
            _viewModel.RemovePropertyChangedCallback(nameof(IUserManagementViewModel.Users), OnUsersChangedAsync);
            base.Dispose();
        }

        #endregion

        #region UI Helpers

        private string GetLastActivityValue(UserSearchResultDM user)
        {
            // A null time gives an empty cell.
            if (user.LastActivityTime.HasValue)
            {
                var localLastActivityDateTime = user.LastActivityTime.Value.ToLocalTime();
                // In this custom format "/" is replaced by the current culture's date separator.
                return $"{localLastActivityDateTime:MM/dd/yyyy}";
            }
            return string.Empty;
        }

        #endregion

        #region Data Loading

        private async Task<GridData<UserSearchResultDM>> ReloadDataAsync(GridState<UserSearchResultDM> state)
        {
            var orderBy = new List<string>();
            
            // Mudblazor holds onto state that it really shouldn't
            // Using this whole structure ensures that the order doesn't get stale when it really shouldn't
            foreach (var sortDefinition in state?.SortDefinitions ?? [])
            {
                var sortValue = sortDefinition.Descending ? "desc" : "asc";
                
                // When SortBy parses as a Guid, the column name comes from calling SortFunc on a
                // new default item, so that function must return the column name. Otherwise SortBy
                // is used directly, e.g. "LastName" with Descending gives "LastName desc".
                var columnName = Guid.TryParse(sortDefinition.SortBy, out var id) 
                    ? sortDefinition.SortFunc(new()).ToString()! 
                    : sortDefinition.SortBy;

                if (!string.IsNullOrEmpty(columnName))
                {
                    orderBy.Add($"{columnName} {sortValue}");
                }
            }
            // With no usable sort, the grid falls back to "DisplayName asc".
            var updatedOrderBy = !orderBy.Any() ? new List<string>(1) { "DisplayName asc" } : orderBy;
            
            // The lists are compared as joined strings, so an unchanged order never gets a new
            // collection assigned.
            if (string.Join(",", updatedOrderBy) !=
                string.Join(",", _viewModel.OrderBy))
            {
                _viewModel.OrderBy = new ObservableCollection<string>(updatedOrderBy);
            }
            
            // A null state gives page 1, because the null passes through "+ 1" to the "??".
            _viewModel.Page = state?.Page + 1 ?? 1; // MudBlazor is 0-indexed
            _viewModel.PageSize = state?.PageSize ?? 10;
            
            // Returns whatever Users and TotalCount hold right now, without waiting for any fetch.
            var result = await Task.FromResult(new GridData<UserSearchResultDM>
            {
                TotalItems = _viewModel.TotalCount,
                Items = _viewModel.Users
            });
            return result;
        }
        
        private async void OnUsersChangedAsync()
        {
            // Makes the grid call ReloadDataAsync again, which picks up the changed Users.
            await _documentDataGrid.ReloadServerData();
        }

        #endregion

        #region Event Handlers

        private async Task OnStateClickAsync(UserSearchResultDM user)
        {
            await _viewModel.ToggleUserStateCommand.ExecuteAsync(user);
        }

        #endregion

        #region Private methods

        private Color GetUserStateChipColor(UserSearchResultDM user)
        {
            // Active users (State true) show a Success chip, and all others show Default.
            return user.State ? Color.Success : Color.Default;
        }

        #endregion
    }
}
