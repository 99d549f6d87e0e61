/*
 * Renders a dropdown for the user's own spoken language, backed by an injected view model that is
 * also set as the binding context. The first item is a "default" sentinel labelled with the call's
 * spoken language, followed by the view model's supported languages. Picking a real language
 * stores it through SetLocalSpokenLanguageCommand, while picking the default, clearing, or picking
 * anything while the custom captions feature is off stores an empty string.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Captions;

public class LocalSpokenLanguageSelect : NowComponent, IDisposable
{
    /// <summary>
    /// Sentinel value for the default item; it is never passed to the command, which receives an
    /// empty string instead.
    /// </summary>
    private const string Default = "default";

    [Inject]
    private IClosedCaptionsCallSettingsViewModel _closedCaptionsViewModel { get; set; } = default!;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // With no local language set, the dropdown shows the default item.
        var selectValue = _closedCaptionsViewModel.IsLocalSpokenLanguageSet
            ? _closedCaptionsViewModel.LocalSpokenLanguage
            : Default;

        // The clear button is shown only when a local language is set.
        bool clearable = _closedCaptionsViewModel.IsLocalSpokenLanguageSet;

        var supportedLocalSpokenLanguages = LanguageStrings.GetLanguages(
            _closedCaptionsViewModel.SupportedLocalSpokenLanguages.ToList()
        );

        builder.OpenComponent<MudBlazor.MudSelect<string>>(0);
        builder.AddComponentParameter(1, "id", this.BuildId(""));
        builder.AddComponentParameter(2, "Label", Selrodex.UnifiedClient.Resources.Strings.MySpokenLanguage);
        builder.AddComponentParameter(3, "Value", selectValue);
        builder.AddComponentParameter(4, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, new System.Func<string, System.Threading.Tasks.Task>(OnValueChanged)));
        builder.AddComponentParameter(5, "OnClearButtonClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Func<System.Threading.Tasks.Task>(OnClearButtonClick)));
        builder.AddComponentParameter(6, "Clearable", clearable);
        builder.AddComponentParameter(7, "Variant", Variant.Outlined);
        builder.AddAttribute(8, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder) => {
            childBuilder.OpenComponent<MudBlazor.MudSelectItem<string>>(9);
            childBuilder.AddComponentParameter(10, "Value", Default);
            childBuilder.AddAttribute(11, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((itemBuilder) => {
                // Shows "Default: " followed by the localized name of the call's spoken language,
                // so the user sees what the default resolves to.
                itemBuilder.AddContent(12, Selrodex.UnifiedClient.Resources.Strings.Default + ": " + LanguageStrings.GetStringResourceForLanguageCode(_closedCaptionsViewModel.SpokenLanguage));
            }));
            childBuilder.CloseComponent();
            
            foreach (var language in supportedLocalSpokenLanguages)
            {
                childBuilder.OpenComponent<MudBlazor.MudSelectItem<string>>(13);
                childBuilder.AddComponentParameter(14, "Value", language.LanguageCode);
                childBuilder.AddAttribute(15, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((itemBuilder) => {
                    itemBuilder.AddContent(16, language.DisplayName);
                }));
                childBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("call", new[] { "captions", "localSpokenLanguageSelect" });
        SetBindingContext(_closedCaptionsViewModel);
    }

    public void Dispose()
    {
        base.Dispose();
    }

    private async Task OnValueChanged(string value)
    {
        // For example, "fr-fr" with the feature enabled stores "fr-fr", while "fr-fr" with the
        // feature disabled stores an empty string, exactly as choosing the default would.
        if (value != Default && _closedCaptionsViewModel.IsCustomClosedCaptionsFeatureEnabled)
        {
            await _closedCaptionsViewModel.SetLocalSpokenLanguageCommand.ExecuteAsync(value);
        }
        else
        {
            await _closedCaptionsViewModel.SetLocalSpokenLanguageCommand.ExecuteAsync(string.Empty);
        }
    }

    private async Task OnClearButtonClick()
    {
        // Clearing resets to the default by storing an empty string.
        await _closedCaptionsViewModel.SetLocalSpokenLanguageCommand.ExecuteAsync(string.Empty);
    }
}
