/*
 * Wraps one configuration setting's content without any group-settings flag. On initialization it
 * starts tracking, binds to the injected base view model and asks it whether the setting's key is
 * visible.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.PlatformInterfaces;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.AppConfigurationSettingItem;

public partial class NonGroupSettingsAppConfigurationSettingItem<TItem> : NowComponent, IDisposable
{
    [Inject]
    private IBaseAppConfigurationViewModel viewModel { get; set; } = null!;

    [Parameter]
    [EditorRequired]
    public required EffectiveAppSettingDM<TItem> EffectiveAppSetting { get; set; }

    [Parameter]
    [EditorRequired]
    public required string Key { get; set; } = string.Empty;

    [Parameter]
    [EditorRequired]
    public required RenderFragment Content { get; set; } = null!;

    private bool IsSettingVisible { get; set; }

    protected override async Task OnInitializedAsync()
    {
        InitializeTracking("appConfiguration", "nonGroupSettingsItem");
        SetBindingContext(viewModel);

        // Until this await completes, IsSettingVisible keeps its default false, so any earlier
        // render treats the setting as hidden.
        IsSettingVisible = await viewModel.IsSettingVisibleAsync(Key);
    }

    public void Dispose()
    {
        base.Dispose();
    }
}
