/*
 * Lets a Blazor form show and edit IDA feature toggles and document-source selections for an
 * organization or group. Each property reads from the parameter objects passed in by the parent
 * and falls back to the injected view model's organization data, but writes go only into those
 * parameter objects. The component subscribes to view model notifications when initialized and
 * unsubscribes when disposed. When document sources are reloaded, it clears the current selection,
 * re-renders, then restores the selection and re-renders again.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Forms.OrgAndGroupForms.Primary;

public partial class PrimaryIdaSettings : SettingsForm, IDisposable
{
    [Inject]
    private IBaseAppConfigurationViewModel viewModel { get; init; } = null!;

    [Parameter, EditorRequired]
    public RemoteAppSettingsDM EffectiveAppSettings { get; set; } = null!;

    [Parameter, EditorRequired]
    public List<IBaseIdaDocumentSourceDM> EffectiveIdaDocumentSources { get; set; } = [];

    [Parameter, EditorRequired]
    public SelectedIdaDocumentSourcesDM EffectiveSelectedIdaDocumentSources { get; set; } = null!;

    [Parameter]
    public EventCallback<bool> OnIdaUseDocumentEnabledChanged { get; set; }

    [Parameter] public bool ForGroupSettings { get; set; }

    private bool IdaUseChatEnabled
    {
        // Fallback chain: the parent's setting first, then the organization setting, then false.
        // For example, with no EffectiveAppSettings and an organization value of true, the getter
        // returns true. If the parent's entry is null, the setter drops the assignment, so the
        // toggle keeps showing the fallback value.
        get => EffectiveAppSettings?.IdaUseChatEnabled?.EffectiveValue ?? viewModel.OrganizationSettings.IdaUseChatEnabled?.EffectiveValue ?? false;
        set
        {
            if (EffectiveAppSettings?.IdaUseChatEnabled != null)
            {
                EffectiveAppSettings.IdaUseChatEnabled.EffectiveValue = value;
            }
        }
    }

    private bool IdaUseCallEnabled
    {
        get => EffectiveAppSettings?.IdaUseCallEnabled?.EffectiveValue ?? viewModel.OrganizationSettings.IdaUseCallEnabled?.EffectiveValue ?? false;
        set
        {
            if (EffectiveAppSettings?.IdaUseCallEnabled != null)
            {
                EffectiveAppSettings.IdaUseCallEnabled.EffectiveValue = value;
            }
        }
    }

    private bool IdaUseCollectionEnabled
    {
        get => EffectiveAppSettings?.IdaUseCollectionEnabled?.EffectiveValue ?? viewModel.OrganizationSettings.IdaUseCollectionEnabled?.EffectiveValue ?? false;
        set
        {
            if (EffectiveAppSettings?.IdaUseCollectionEnabled != null)
            {
                EffectiveAppSettings.IdaUseCollectionEnabled.EffectiveValue = value;
            }
        }
    }

    private bool IdaUseImageEnabled
    {
        get => EffectiveAppSettings?.IdaUseImageEnabled?.EffectiveValue ?? viewModel.OrganizationSettings.IdaUseImageEnabled?.EffectiveValue ?? false;
        set
        {
            if (EffectiveAppSettings?.IdaUseImageEnabled != null)
            {
                EffectiveAppSettings.IdaUseImageEnabled.EffectiveValue = value;
            }
        }
    }

    private bool IdaUseDocumentEnabled
    {
        get => EffectiveAppSettings?.IdaUseDocumentEnabled?.EffectiveValue ?? viewModel.OrganizationSettings.IdaUseDocumentEnabled?.EffectiveValue ?? false;
        set
        {
            if (EffectiveAppSettings?.IdaUseDocumentEnabled != null)
            {
                EffectiveAppSettings.IdaUseDocumentEnabled.EffectiveValue = value;

                // A property setter cannot await, so the parent callback runs fire-and-forget and
                // its task is discarded.
                if (OnIdaUseDocumentEnabledChanged.HasDelegate)
                {
                    _ = OnIdaUseDocumentEnabledChanged.InvokeAsync(value);
                }
            }
        }
    }

    private List<IBaseIdaDocumentSourceDM> IdaDocumentSources
    {
        // The parameter defaults to an empty list, so the view model list is used only when the
        // parent passes null.
        get => EffectiveIdaDocumentSources ?? viewModel.IdaDocumentSourceSettings;
        set
        {
            if (EffectiveIdaDocumentSources != null)
            {
                EffectiveIdaDocumentSources = value;
            }
        }
    }

    private IEnumerable<SelectableIaDocumentSourceDM> SelectedIdaDocumentSources
    {
        get => EffectiveSelectedIdaDocumentSources?.SelectedSources ?? viewModel.SelectedIdaDocumentSources.SelectedSources;
        set
        {
            if (EffectiveSelectedIdaDocumentSources != null)
            {
                // Stores a new collection built from the given sequence, so the parent's object
                // never holds the caller's enumerable itself.
                EffectiveSelectedIdaDocumentSources.SelectedSources = new(value);
            }
        }
    }

    private SettingsCategoriesDM _category = SettingsCategoriesDM.Ida;

    protected override void OnInitialized()
    {
        InitializeTracking("forms", new[] { "idaSettings" });

        SetBindingContext(viewModel);

        // Paired with the unsubscribe in Dispose, so the view model does not keep calling back
        // into a disposed component.
        viewModel.NotificationRaised += HandleAppConfigurationNotification;
    }

    /// <summary>
    /// Unsubscribes before the base cleanup runs; `new` hides the base Dispose rather than
    /// overriding it.
    /// </summary>
    public new void Dispose()
    {
        viewModel.NotificationRaised -= HandleAppConfigurationNotification;

        base.Dispose();
    }

    private void HandleAppConfigurationNotification(NotificationArgs<AppConfigurationNotificationCodeDM, object> args)
    {
        if (args.Code == AppConfigurationNotificationCodeDM.IdaDocumentSourcesUpdated)
        {
            // Force selection to get reset when IDA document sources get reloaded.
            var oldSelection = SelectedIdaDocumentSources;
            // Rendering once with an empty selection makes bound controls drop their state before
            // the old selection is applied again. Both assignments take effect only when the
            // parent supplied EffectiveSelectedIdaDocumentSources.
            SelectedIdaDocumentSources = [];
            InvokeStateHasChanged();
            // oldSelection still refers to the previous collection, so it is copied back into a
            // fresh one.
            SelectedIdaDocumentSources = oldSelection;
            InvokeStateHasChanged();
        }
    }
}
