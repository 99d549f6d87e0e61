/*
 * Renders an outlined MudSelect that shows and changes the call's caption language through the
 * closed-captions view model. Each render reads the current language, the set flag and the
 * supported languages from the view model. The first option is a "default" entry labelled with the
 * local spoken language, followed by one option per supported language. Picking an option or
 * pressing clear runs SetCaptionLanguageCommand, and the default entry or a clear is sent as an
 * empty string. OnInitialized sets the view model as the binding context and starts tracking under
 * the call/captions path.
 */
using System.Linq;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Captions;

public class CaptionLanguageSelect : NowComponent, IDisposable
{
    /// <summary>
    /// Sentinel value for the first option. It stands for "no language set" and OnValueChanged
    /// turns it into an empty string, so the view model never receives it.
    /// </summary>
    private const string Default = "default";

    [Inject]
    private IClosedCaptionsCallSettingsViewModel _closedCaptionsViewModel { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The select needs a value that matches an option, so an unset language is shown as the
        // sentinel. For example, if IsCaptionLanguageSet is false, selectedValue is "default" and
        // the default option appears selected.
        string selectedValue = _closedCaptionsViewModel.IsCaptionLanguageSet ? _closedCaptionsViewModel.CaptionLanguage : Default;
        // Clear is offered only when a language is set. Clearing and picking the default option
        // both send an empty string.
        bool clearable = _closedCaptionsViewModel.IsCaptionLanguageSet;
        // The option list is rebuilt from the view model's supported languages on every render.
        var supportedCaptionLanguages = LanguageStrings.GetLanguages(_closedCaptionsViewModel.SupportedCaptionLanguages.ToList());

        builder.OpenComponent<MudSelect<string>>(0);
        builder.AddComponentParameter(1, "id", BuildId(""));
        builder.AddComponentParameter(2, "Label", Strings.CaptionLanguage);
        builder.AddComponentParameter(3, "Value", selectedValue);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, OnValueChanged));
        builder.AddComponentParameter(5, "OnClearButtonClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClearButtonClick));
        builder.AddComponentParameter(6, "Clearable", clearable);
        builder.AddComponentParameter(7, "Variant", Variant.Outlined);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(selectBuilder =>
        {
            selectBuilder.OpenComponent<MudSelectItem<string>>(9);
            selectBuilder.AddComponentParameter(10, "Value", Default);
            selectBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                // The default option's label joins the localized word for default with the name
                // that LanguageStrings gives for the local spoken language code.
                itemBuilder.AddContent(12, Strings.Default + ": " + LanguageStrings.GetStringResourceForLanguageCode(_closedCaptionsViewModel.LocalSpokenLanguageTranslationCode));
            }));
            selectBuilder.CloseComponent();

            // The options have no keys, so each one reuses sequence numbers 13 to 16 and the
            // renderer matches them by position when the list changes.
            foreach (var language in supportedCaptionLanguages)
            {
                selectBuilder.OpenComponent<MudSelectItem<string>>(13);
                selectBuilder.AddComponentParameter(14, "Value", language.LanguageCode);
                selectBuilder.AddAttribute(15, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.AddContent(16, language.DisplayName);
                }));
                selectBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("call", "captions", "captionLanguageSelect");
        SetBindingContext(_closedCaptionsViewModel);
    }

    public void Dispose()
    {
        base.Dispose();
    }

    /// <summary>
    /// Maps the selected option to a command argument: a real language code is passed through and
    /// the sentinel becomes an empty string.
    /// </summary>
    private async Task OnValueChanged(string value)
    {
        if (value != Default)
        {
            await _closedCaptionsViewModel.SetCaptionLanguageCommand.ExecuteAsync(value);
        }
        else
        {
            await _closedCaptionsViewModel.SetCaptionLanguageCommand.ExecuteAsync(string.Empty);
        }
    }

    /// <summary>
    /// Does the same as picking the default option: it sends an empty string, which resets the
    /// caption language.
    /// </summary>
    private async Task OnClearButtonClick()
    {
        await _closedCaptionsViewModel.SetCaptionLanguageCommand.ExecuteAsync(string.Empty);
    }
}
