/*
 * Shows a full-width modal for editing the selected group's settings through the injected group
 * view model. Each time parameters are set, it resets to the homepage category and captures the
 * group's Knowledge Capture drive URL, IDA document flag and display name. Confirm first asks the
 * drive URL check, then commits the contact lists form, saves any pending rename and closes with
 * an Ok result. Renaming is a toggled mode that Enter can also commit.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Forms.OrgAndGroupForms.Primary;
using Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Forms.OrgAndGroupForms.Secondary;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.AppConfigurationSettingCategory;
using Microsoft.AspNetCore.Components.Authorization;
using Strings = Selrodex.UnifiedClient.Resources.Strings;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Components.Group;

public partial class EditGroupSettingsDialog : SettingsListComponent, IDisposable
{
    /// <summary>
    /// Rename buffer, reloaded from the group's display name whenever rename mode toggles or
    /// parameters are set.
    /// </summary>
    private string _groupName = string.Empty;

    [CascadingParameter]
    private MudDialogInstance? MudDialog { get; set; }

    [Inject]
    private IGroupSettingsAppConfigurationViewModel? viewModel { get; set; }

    protected Forms.OrgAndGroupForms.Secondary.SecondaryContactListsSettings contactListsForm;

    bool _idaUseDocumentEnabled;
    private bool _editingGroupNameInProgress;

    protected override void OnInitialized()
    {
        base.OnInitialized();
        InitializeTracking("group", new string[] { "editDialog" });
        SetBindingContext(viewModel);
    }

    public void Dispose()
    {
        base.Dispose();
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        SelectedCategory = SettingsCategoriesDM.Homepage;
        // Starting value kept before editing; Confirm later passes the current value to
        // ConfirmKCDriveUrlChangeAsync.
        originalKnowledgeCaptureDriveUrl = viewModel.SelectedGroup?.GroupSettings.KnowledgeCaptureDriveUrl?.EffectiveValue;
        // Group value wins, then organization, then false; e.g. no group value and organization
        // true gives true.
        _idaUseDocumentEnabled = viewModel.SelectedGroup?.GroupSettings.IdaUseDocumentEnabled?.EffectiveValue ?? viewModel.OrganizationSettings.IdaUseDocumentEnabled?.EffectiveValue ?? false;
        _groupName = viewModel.SelectedGroup?.DisplayName ?? string.Empty;
    }

    public static IDialogReference? ShowEditGroupSettingsDialog(IDialogService dialogService)
    {
        // Backdrop clicks do not close this dialog.
        return dialogService.Show<EditGroupSettingsDialog>(string.Empty,
            new DialogOptions() { BackdropClick = false, MaxWidth = MaxWidth.ExtraExtraLarge, FullWidth = true });
    }

    private async Task Confirm()
    {
        // When this returns false nothing is saved and the dialog stays open.
        if (await ConfirmKCDriveUrlChangeAsync(viewModel.SelectedGroup?.GroupSettings.KnowledgeCaptureDriveUrl?.EffectiveValue))
        {
            if(contactListsForm != null)
                await contactListsForm.ConfirmAsync();

            // The rename is saved only while rename mode is still on.
            if(_editingGroupNameInProgress)
                await UpdateGroupName();

            MudDialog?.Close(DialogResult.Ok(true));
        }
    }
    
    private void Cancel()
    {
        MudDialog?.Cancel();
    }

    private void SetEditGroupName(bool enabled)
    {
        _editingGroupNameInProgress = enabled;
        // Resetting to the stored name discards any unsaved typing on both enabling and
        // cancelling.
        _groupName = viewModel.SelectedGroup?.DisplayName ?? string.Empty;
        StateHasChanged();
        MudDialog?.StateHasChanged();
    }

    private async Task UpdateGroupName()
    {
        // Trimming first means "  " becomes empty and is skipped, leaving rename mode on.
        _groupName = _groupName.Trim();
        if (string.IsNullOrEmpty(_groupName))
        {
            return;
        }
        await viewModel.UpdateGroupNameCommand.ExecuteAsync(_groupName);
        SetEditGroupName(false);
    }

    private async Task OnRenameEnterPressed(KeyboardEventArgs args)
    {
        if (_editingGroupNameInProgress)
        {
            // Checks both Code and Key, so the main and numpad Enter keys both commit.
            if (args.Code == "Enter" || args.Code == "NumpadEnter" || args.Key == "Enter")
            {
                await UpdateGroupName();
            }
        }
    }

    private void OnIdaUseDocumentEnabledChanged(bool enabled)
    {
        // Only the local field changes; nothing here saves it.
        _idaUseDocumentEnabled = enabled;
    }
}
