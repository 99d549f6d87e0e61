/*
 * Renders a form for editing the login message shown to users: a show/hide toggle, a text field
 * capped at 750 characters, and a live markdown preview of the message. The toggle and text are
 * read from the EffectiveCustomMessagesSettings parameter, falling back to the injected view
 * model's CustomMessagesSettings when the parameter is null. Edits are written back only into the
 * parameter object, never into the view model. The whole group sits inside an
 * AppConfigurationSettingItem keyed "UserInterface:CustomMessages". OnInitialized sets up tracking
 * and binds the view model before the first render, and the rendered MudForm is captured into
 * FormRef.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings;
using Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Components.SettingComponents;
using Selrodex.UnifiedClient.SharedUI.Components.Auth;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models.AppConfiguration;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Forms.OrgAndGroupForms.Primary;

public class PrimaryCustomMessagesSettings : SettingsForm, IDisposable
{
    [Inject] private IBaseAppConfigurationViewModel viewModel { get; set; }
    [Parameter][EditorRequired] public RemoteAppSettingsDM EffectiveAppSettings { get; set; }
    [Parameter][EditorRequired] public CustomMessagesSettingsDM EffectiveCustomMessagesSettings { get; set; }
    [Parameter] public bool ForGroupSettings { get; set; }

    private bool ShowLoginMessage
    {
        // When the parameter is null, the view model's value is shown. Writes are then dropped by
        // the setter, so after a toggle the next render shows the view model value again.
        get => EffectiveCustomMessagesSettings?.ShowLoginMessage ?? viewModel.CustomMessagesSettings.ShowLoginMessage;
        set
        {
            // The property pattern with a discard matches any non-null instance, so this works as
            // a null check on the parameter object.
            if (EffectiveCustomMessagesSettings is { ShowLoginMessage: var _ })
                EffectiveCustomMessagesSettings.ShowLoginMessage = value;
        }
    }
    private string LoginMessage
    {
        // Falls back to the parameter, then the view model, then an empty string, so the text
        // field and preview never get null.
        get => EffectiveCustomMessagesSettings?.LoginMessage ?? viewModel.CustomMessagesSettings.LoginMessage ?? string.Empty;
        set
        {
            if (EffectiveCustomMessagesSettings is not null)
                EffectiveCustomMessagesSettings.LoginMessage = value;
        }
    }

    /// <summary>
    /// Shared by the field's MaxLength, its Counter display and the MaxCustomMessageCharacters
    /// validator, so changing it here updates all three.
    /// </summary>
    private const int CustomMessageMaxLength = 750;
    private SettingsCategoriesDM _category = SettingsCategoriesDM.CustomMessages;

    /// <summary>
    /// Hand-written render tree: sequence numbers must stay constant per call site for Blazor's
    /// diffing to match elements between renders, so new nodes need fresh, non-reused numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudForm>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(formContent =>
        {
            formContent.OpenComponent<MudPaper>(2);
            formContent.AddComponentParameter(3, "Class", "pa-4");
            formContent.AddAttribute(4, "ChildContent", (RenderFragment)(paperContent =>
            {
                paperContent.OpenComponent<SettingsTitle>(5);
                paperContent.AddComponentParameter(6, "Title", Resources.Strings.CustomMessages);
                paperContent.AddComponentParameter(7, "Icon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M18 16v-5c0-3.07-1.64-5.64-4.5-6.32V4c0-.83-.67-1.5-1.5-1.5s-1.5.67-1.5 1.5v.68C7.63 5.36 6 7.92 6 11v5l-2 2v1h16v-1l-2-2zm-5 0h-2v-2h2v2zm0-4h-2V8h2v4zm-1 10c1.1 0 2-.9 2-2h-4c0 1.1.89 2 2 2z\"/>");
                paperContent.CloseComponent();

                paperContent.OpenComponent<AppConfigurationSettingItem.AppConfigurationSettingItem<string>>(9);
                paperContent.AddComponentParameter(10, "EffectiveAppSetting", EffectiveAppSettings?.CustomMessagesSettingsJson);
                paperContent.AddComponentParameter(11, "Key", "UserInterface:CustomMessages");
                paperContent.AddComponentParameter(12, "Category", _category);
                paperContent.AddComponentParameter(13, "ForGroupSettings", ForGroupSettings);
                paperContent.AddComponentParameter(14, "ChildContent", (RenderFragment)(itemContent =>
                {
                    itemContent.OpenComponent<BooleanSettingComponent>(15);
                    itemContent.AddComponentParameter(16, "Key", "UserInterface:CustomMessages");
                    itemContent.AddComponentParameter(17, "Label", Resources.Strings.ShowLoginMessage);
                    // The toggle is disabled only when the effective app settings carry no
                    // CustomMessagesSettingsJson, including when EffectiveAppSettings itself is
                    // null.
                    itemContent.AddComponentParameter(18, "Disabled", EffectiveAppSettings?.CustomMessagesSettingsJson == null);
                    itemContent.AddComponentParameter(19, "Checked", ShowLoginMessage);
                    // The callback is created with this component as receiver, so after
                    // ShowLoginMessage is set the component re-renders and the Checked value is
                    // read again through the getter.
                    itemContent.AddComponentParameter(20, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => ShowLoginMessage = value));
                    itemContent.CloseComponent();

                    itemContent.OpenComponent<MudTextField<string>>(22);
                    itemContent.AddComponentParameter(23, "Variant", Variant.Outlined);
                    itemContent.AddComponentParameter(24, "Label", Resources.Strings.LoginMessage);
                    itemContent.AddComponentParameter(25, "AutoGrow", true);
                    itemContent.AddComponentParameter(26, "Lines", 2);
                    itemContent.AddComponentParameter(27, "Counter", (int?)CustomMessageMaxLength);
                    itemContent.AddComponentParameter(28, "MaxLength", CustomMessageMaxLength);
                    itemContent.AddComponentParameter(29, "Immediate", true);
                    // Runs on each keystroke because Immediate is true.
                    itemContent.AddComponentParameter(30, "Validation", new Func<string, IEnumerable<string>>(MaxCustomMessageCharacters));
                    itemContent.AddComponentParameter(31, "Class", "mt-6");
                    itemContent.AddComponentParameter(32, "Value", LoginMessage);
                    itemContent.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<string>(this, value => LoginMessage = value));
                    itemContent.CloseComponent();

                    itemContent.OpenComponent<MudText>(35);
                    itemContent.AddComponentParameter(36, "Typo", Typo.caption);
                    itemContent.AddAttribute(37, "ChildContent", (RenderFragment)(textContent =>
                    {
                        textContent.AddContent(38, Resources.Strings.MessageMayUseMarkdown);
                    }));
                    itemContent.CloseComponent();

                    itemContent.OpenComponent<MudText>(40);
                    itemContent.AddComponentParameter(41, "Typo", Typo.subtitle1);
                    itemContent.AddComponentParameter(42, "Class", "mt-4 mb-2");
                    itemContent.AddAttribute(43, "ChildContent", (RenderFragment)(textContent =>
                    {
                        textContent.AddContent(44, "Preview");
                    }));
                    itemContent.CloseComponent();

                    itemContent.OpenComponent<MudCard>(46);
                    itemContent.AddComponentParameter(47, "Outlined", true);
                    itemContent.AddComponentParameter(48, "Elevation", 1);
                    itemContent.AddComponentParameter(49, "Class", "pa-4 border-2");
                    itemContent.AddAttribute(50, "ChildContent", (RenderFragment)(cardContent =>
                    {
                        cardContent.OpenComponent<CustomMessageMarkdown>(51);
                        // Bound to the same LoginMessage getter as the text field, so the preview
                        // follows each keystroke once ValueChanged triggers a re-render.
                        cardContent.AddComponentParameter(52, "Value", LoginMessage);
                        cardContent.CloseComponent();
                    }));
                    itemContent.CloseComponent();
                }));
                paperContent.CloseComponent();
            }));
            formContent.CloseComponent();
        }));
        // The capture is added after the ChildContent attribute and before CloseComponent, as the
        // render tree requires for the MudForm frame. It hands the MudForm instance to the
        // inherited FormRef.
        builder.AddComponentReferenceCapture(53, value => FormRef = (MudForm)value);
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Called before SetBindingContext, once per component instance, before the first
        // BuildRenderTree. The nameof expressions pass the literal strings "forms" and
        // "CustomMessages".
        InitializeTracking(nameof(SettingsLevels.forms), nameof(SettingsCategoriesDM.CustomMessages));
        SetBindingContext(viewModel);
    }
    /// <summary>
    /// Hides the base Dispose with new and forwards to it, so disposing through this type still
    /// runs SettingsForm's cleanup.
    /// </summary>
    public new void Dispose() => base.Dispose();

    private IEnumerable<string> MaxCustomMessageCharacters(string arg)
    {
        // Null input gives no messages because the null-conditional comparison is false. For
        // example, a 751-character string yields one message formatted with 750, while a
        // 750-character string yields none.
        if (arg?.Length > CustomMessageMaxLength)
            yield return string.Format(Resources.Strings.CustomMessageMaxLengthPartial, CustomMessageMaxLength);
    }
}
