/*
 * Wraps one configuration setting's content with an "applied to group settings" flag, using the
 * injected group-settings view model. On initialization it starts tracking, binds to the view
 * model, derives the flag from whether an effective setting was supplied, then asks the view model
 * whether the setting's key is visible. Each change to the flag is pushed to the view model
 * together with Key and Category.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Selrodex.UnifiedClient.ViewModels;
using MudBlazor;
using Selrodex.UnifiedClient.PlatformInterfaces;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.AppConfigurationSettingItem;
public partial class GroupSettingsAppConfigurationSettingItem<TItem> : NowComponent, IDisposable
{
    [Inject]
    private IGroupSettingsAppConfigurationViewModel viewModel { get; set; } = null!;

    [Parameter]
    [EditorRequired]
    public required EffectiveAppSettingDM<TItem> EffectiveAppSetting { get; set; }

    [Parameter]
    [EditorRequired]
    public required string Key { get; set; } = string.Empty;

    [Parameter]
    [EditorRequired]
    public required string Class { get; set; } = string.Empty;

    [Parameter]
    [EditorRequired]
    public required SettingsCategoriesDM Category { get; set; } = default;

    [Parameter]
    [EditorRequired]
    public required RenderFragment Content { get; set; } = null!;

    private bool appliedToGroupSettings;
    /// <summary>
    /// The setter forwards every assignment to the view model, including the one made during
    /// initialization, so the view model receives the default state before any user change.
    /// </summary>
    private bool AppliedToGroupSettings
    {
        get => appliedToGroupSettings;
        set
        {
            appliedToGroupSettings = value;
            viewModel.ChangeSettingAppliedToGroupSettings(Key, Category, appliedToGroupSettings);
        }
    }

    private bool IsSettingVisible { get; set; }

    protected override async Task OnInitializedAsync()
    {
        InitializeTracking("appConfiguration", "groupSettingsItem");
        SetBindingContext(viewModel);

        //By default AppliedToGroupSettings Checkbox is going to be Checked if EffectiveAppSettings exist for the whole application and for the selected group Setting.
        AppliedToGroupSettings = EffectiveAppSetting != null;

        // IsSettingVisible stays at its default false until this await completes, so any render
        // that happens before then treats the setting as hidden.
        IsSettingVisible = await viewModel.IsSettingVisibleAsync(Key);
    }

    public void Dispose()
    {
        base.Dispose();
    }
}
