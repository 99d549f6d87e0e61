/*
 * Code-behind for a Blazor groups list. It lets the user edit a group's settings in a dialog,
 * delete a group after confirmation, reorder groups by drag and drop, and react to group imports
 * announced by the view model. Every action goes through the injected view model, and its outcome
 * is shown in a top-centre snackbar. Reordering works on a private copy of the groups:
 * BeginReordering fills it, drop events rearrange it, and SaveNewOrderAsync or StopReordering
 * empties it. The notification handler is attached in OnInitialized and detached in Dispose.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Components.Group
{
    public partial class GroupsList : NowComponent, IDisposable
    {
        private MudDropContainer<GroupDM> _dropContainer = default!;
        /// <summary>
        /// Working copy of the groups, filled only while reordering and empty otherwise.
        /// </summary>
        private List<GroupDM> _dropItems = new List<GroupDM>();
        private bool _reordering = false;

        [Inject]
        private ISnackbar Snackbar { get; set; } = default!;

        [Inject]
        private IDialogService Dialog { get; set; } = default!;

        [Inject]
        private IGroupSettingsAppConfigurationViewModel viewModel { get; set; } = default!;

        /// <summary>
        /// Menu actions are blocked while the view model is busy or a reorder is in progress.
        /// </summary>
        private bool DisableMenuButtons => viewModel.IsBusy || _reordering;

        private string InfoText => viewModel.Groups.Count == 0 ? Strings.ManageGroupsInfo : Strings.GroupsOrderInfo;

        protected override void OnInitialized()
        {
            InitializeTracking(
                "groups",
                new string[] { "groupsList" });
            SetBindingContext(viewModel);
            StartProcessingBreakpointChanges(null);
            viewModel.NotificationRaised += HandleNotificationRaised;
        }

        public new void Dispose()
        {
            viewModel.NotificationRaised -= HandleNotificationRaised;
            base.Dispose();
        }

        private async Task ShowEditGroupSettingsDialog(string groupId)
        {
            // The group is selected before the dialog opens.
            viewModel.SetSelectedGroup(groupId);
            DialogResult result = await EditGroupSettingsDialog.ShowEditGroupSettingsDialog(Dialog).Result;

            // The selection is checked again after the dialog closes. If it is null, nothing is
            // saved or reset.
            if (viewModel.SelectedGroup is not null)
            {
                // A null result counts as cancelled. Cancelling calls ResetGroups, which discards
                // the edits.
                if (result?.Canceled is false)
                {
                    var success = await viewModel.UpdateAppSettingsForSelectedGroupAsync();
                    Severity severity = success ? Severity.Success : Severity.Error;
                    string message = success ? Strings.SettingsSavedForPartial : Strings.SettingsFailedForPartial;
                    ShowSnackbarMessage(string.Format(message, viewModel.SelectedGroup.DisplayName), severity);
                }
                else
                {
                    viewModel.ResetGroups();
                }
            }

            // The selection is cleared after every outcome.
            viewModel.SetSelectedGroup(string.Empty);
        }

        private async Task ConfirmDeleteGroup(GroupDM group)
        {
            var confirmation = await OkCancelDialog.ShowOkCancelDialog(
                Dialog,
                Strings.DeleteGroup,
                "confirmDeleteGroup",
                Strings.DeleteGroupMessage ?? "",
                true,
                "",
                "",
                new List<string>(1) { group.DisplayName }).Result;

            // A null confirmation is treated like Cancel, so the group is not deleted.
            if (confirmation?.Canceled is false)
            {
                await viewModel.DeleteGroupCommand.ExecuteAsync(group.Id);
            }
        }

        private void GroupsOrderUpdated(MudItemDropInfo<GroupDM> dropItem)
        {
            if (dropItem.Item is null)
            {
                return;
            }

            // The dropped item must already be in _dropItems. It is moved from its old index to
            // the drop index. For example, with A, B, C and A dropped at index 2, RemoveAt(0)
            // leaves B, C and Insert(2) gives B, C, A.
            var currentItemIndex = _dropItems.IndexOf(dropItem.Item);
            var updatedIndex = dropItem.IndexInZone;

            _dropItems.RemoveAt(currentItemIndex);
            _dropItems.Insert(updatedIndex, dropItem.Item);
        }

        private void BeginReordering()
        {
            // Nothing is cleared here, so this depends on StopReordering having emptied the list
            // after the previous reorder.
            _dropItems.AddRange(viewModel.Groups);
            _reordering = true;
        }

        private async Task SaveNewOrderAsync()
        {
            // StackRank is 1-based and follows list position, so three items get ranks 1, 2 and 3.
            for (int i = 0; i < _dropItems.Count; i++)
            {
                _dropItems[i].StackRank = i + 1;
            }

            var success = await viewModel.UpdateGroupsListOrderAsync(_dropItems);
            Severity severity = success ? Severity.Success : Severity.Error;
            string message = success ? Strings.GroupsReorderSuccess : Strings.GroupsReorderFailed;
            ShowSnackbarMessage(message, severity);
            // Reorder mode ends whether the save succeeded or failed.
            StopReordering();
        }

        private void StopReordering()
        {
            _dropItems.Clear();
            _reordering = false;
        }

        private void ShowSnackbarMessage(string message, Severity severity)
        {
            Snackbar.Add(message, severity, config =>
            {
                // These two settings change the snackbar's shared Configuration, not just this one
                // message.
                Snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
                Snackbar.Configuration.ClearAfterNavigation = true;
                config.HideTransitionDuration = 3;
                config.ShowCloseIcon = false;
            });
        }

        private void HandleNotificationRaised(NotificationArgs<AppConfigurationNotificationCodeDM, object> notification)
        {
            if (notification.Code == AppConfigurationNotificationCodeDM.EntraGroupsImported)
            {
                // A payload that is not a List<EntraGroupDM> is reported as a failed import. An
                // empty list gives an info message, and a non-empty one opens the import dialog.
                if (notification.Payload is List<EntraGroupDM> groups)
                {
                    if (groups.Count > 0)
                    {
                        ImportGroupsDialog.Show(Dialog, groups);
                    }
                    else
                    {
                        ShowSnackbarMessage(Strings.NoGroupsToImport, Severity.Info);
                    }
                }
                else
                {
                    ShowSnackbarMessage(Strings.FailedGroupImport, Severity.Error);
                }
            }
        }
    }
}
