using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Components.SettingComponents;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Forms.OrgAndGroupForms.Primary;

/// <inheritdoc />
public partial class PrimaryPermissionsSettings : SettingsForm, IDisposable
{
    /// <summary>
    /// This will be populated automatically with the correct ViewModel so DO NOT do that
    /// </summary>
    [Inject]
    private IBaseAppConfigurationViewModel viewModel { get; set; } = default!;

    /// <summary>
    /// The variable for current category type
    /// </summary>
    private SettingsCategoriesDM _category = SettingsCategoriesDM.Permissions;

    /// <summary>
    /// The settings edited by this form
    /// </summary>
    [Parameter]
    [EditorRequired]
    public RemoteAppSettingsDM? EffectiveAppSettings { get; set; }

    /// <summary>
    /// Used to denote that the parent holds the tenant settings and this the Groups page NOT the Org page so tenant settings should not be updated
    /// </summary>
    [Parameter]
    public bool ForGroupSettings { get; set; } = false;

    /// <summary>
    /// Property to represent boolean setting and to fetch and write the value respectively
    /// </summary>
    private bool MeetingInviteOnly
    {
        get => EffectiveAppSettings?.MeetingInviteOnly?.EffectiveValue ?? viewModel.OrganizationSettings.MeetingInviteOnly?.EffectiveValue ?? default!;
        set
        {
            if (EffectiveAppSettings?.MeetingInviteOnly != null)
            {
                EffectiveAppSettings.MeetingInviteOnly.EffectiveValue = value;
            }
        }
    }

    /// <summary>
    /// Property to represent allow guests to enter a meeting
    /// </summary>
    private MeetingGuestsAllowedDM MeetingGuestsAllowed
    {
        get => EffectiveAppSettings?.MeetingGuestsAllowed?.EffectiveValue ?? viewModel.OrganizationSettings.MeetingGuestsAllowed?.EffectiveValue ?? default!;
        set
        {
            if (EffectiveAppSettings?.MeetingGuestsAllowed != null)
            {
                EffectiveAppSettings.MeetingGuestsAllowed.EffectiveValue = value;
            }
        }
    }

    /// <summary>
    /// Property to represent boolean setting and to fetch and write the value respectively
    /// </summary>
    private bool DirectorySearchEnabled
    {
        get => EffectiveAppSettings?.DirectorySearchEnabled?.EffectiveValue ?? viewModel.OrganizationSettings.DirectorySearchEnabled?.EffectiveValue ?? true;
        set
        {
            if (EffectiveAppSettings?.DirectorySearchEnabled != null)
            {
                EffectiveAppSettings.DirectorySearchEnabled.EffectiveValue = value;
            }
        }
    }

    /// <summary>
    /// Initializing the parameters and handlers
    /// </summary>
    protected override void OnInitialized()
    {
        InitializeTracking("forms", new[] { "permissionsSettings" });
        SetBindingContext(viewModel);
    }
    /// <inheritdoc />
    public new void Dispose()
    {
        base.Dispose();
    }
}
