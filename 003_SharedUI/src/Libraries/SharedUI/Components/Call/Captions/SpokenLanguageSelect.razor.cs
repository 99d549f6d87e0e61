/*
 * Shows the call's spoken language either as a read-only text field with its localized name or as
 * a dropdown over a fixed list of language codes. A dropdown choice updates SelectedSpokenLanguage
 * and raises SelectedSpokenLanguageChanged, which is the parameter-plus-Changed pair Blazor
 * two-way binding expects. Disabled applies only to the dropdown.
 */
using Selrodex.UnifiedClient.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Captions;

public class SpokenLanguageSelect : NowComponent
{
    [Parameter]
    public bool ReadOnly { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// Defaults to "en-us" when the parent supplies no value; the code must match an entry in the
    /// supported list for the dropdown to show it as selected.
    /// </summary>
    [Parameter]
    public string SelectedSpokenLanguage { get; set; } = "en-us";

    [Parameter]
    public EventCallback<string> SelectedSpokenLanguageChanged { get; set; }

    /// <summary>
    /// Static, so every instance shares the same list of lowercase language-region codes.
    /// </summary>
    private static IReadOnlyList<string> _supportedSpokenLanguages = new List<string>(){
        "ar-sa","ar-ae","zh-cn","zh-hk","zh-tw","cs-cz","da-dk","nl-be","nl-nl","de-de","en-au",
        "en-ca","en-in","en-nz","en-gb","en-us","es-mx","es-es","fi-fi","fr-ca","fr-fr",
        "el-gr","he-il",	"hi-in","hu-hu","it-it","ja-jp","ko-kr","nb-no","pl-pl","pt-br","pt-pt",
        "ro-ro","ru-ru","sk-sk","sv-se","th-th","tr-tr","uk-ua","vi-vn","cy-gb"};

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The read-only branch returns early, so no dropdown is built and Disabled has no effect.
        if (ReadOnly)
        {
            var languageName = LanguageStrings.GetStringResourceForLanguageCode(SelectedSpokenLanguage);

            builder.OpenComponent<MudTextField<string>>(0);
            builder.AddComponentParameter(1, "Value", languageName);
            builder.AddComponentParameter(2, "Label", Selrodex.UnifiedClient.Resources.Strings.SystemCallLanguage);
            builder.AddComponentParameter(3, "ReadOnly", true);
            builder.AddComponentParameter(4, "Variant", Variant.Outlined);
            builder.AddComponentParameter(5, "Margin", Margin.Dense);
            builder.CloseComponent();
            return;
        }

        // Codes are turned into entries with LanguageCode and DisplayName on each render; the
        // codes become item values and the names become labels.
        var supportedSpokenLanguages = LanguageStrings.GetLanguages(_supportedSpokenLanguages.ToList());

        builder.OpenComponent<MudSelect<string>>(6);
        builder.AddComponentParameter(7, "id", BuildId(""));
        builder.AddComponentParameter(8, "Label", Selrodex.UnifiedClient.Resources.Strings.SystemCallLanguage);
        builder.AddComponentParameter(9, "Value", SelectedSpokenLanguage);
        builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, new Func<string, Task>(OnValueChanged)));
        builder.AddComponentParameter(11, "Variant", Variant.Outlined);
        builder.AddComponentParameter(12, "Disabled", Disabled);
        builder.AddAttribute(13, "ChildContent", (RenderFragment)((childBuilder) =>
        {
            foreach (var language in supportedSpokenLanguages)
            {
                childBuilder.OpenComponent<MudSelectItem<string>>(14);
                childBuilder.AddComponentParameter(15, "Value", language.LanguageCode);
                childBuilder.AddAttribute(16, "ChildContent", (RenderFragment)((itemBuilder) =>
                {
                    itemBuilder.AddContent(17, language.DisplayName);
                }));
                childBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("call", new[] { "captions", "spokenLanguageSelect" });
    }

    private async Task OnValueChanged(string value)
    {
        // Assigned locally before raising the callback so the component shows the new value even
        // when the parent does not bind it back.
        SelectedSpokenLanguage = value;
        await SelectedSpokenLanguageChanged.InvokeAsync(SelectedSpokenLanguage);
    }
}
