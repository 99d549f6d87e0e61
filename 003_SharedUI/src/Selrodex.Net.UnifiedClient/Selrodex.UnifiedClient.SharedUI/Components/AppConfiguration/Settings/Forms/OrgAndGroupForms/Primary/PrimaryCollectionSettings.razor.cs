/*
 * A Blazor form, built by hand as a render tree, edits the collection-related settings: image
 * auto-tagging, location on images, camera flash, the term used for collections, a SharePoint
 * document library URL and two delegated-permission flags. Each setting is read through a private
 * property that tries the effective settings object first, then the view model's organization
 * settings, then a fixed default. Writes from the controls go back through the same property, and
 * only when the matching effective sub-setting exists. BuildRenderTree wraps the content in a
 * MudForm and captures it into FormRef. BuildPaperContent lays out one setting component per
 * option and delegates the custom editors to the helper builders. OnInitialized starts tracking
 * and binds the view model.
 */
using Selrodex.UnifiedClient.Resources;
using static Selrodex.UnifiedClient.Resources.Strings.KnowledgeCollections;
using Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Components;
using Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Components.SettingComponents;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Camera;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System;
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Forms.OrgAndGroupForms.Primary;

/// <summary>
/// Adds IDisposable on top of SettingsForm so that interface calls reach the Dispose declared
/// below.
/// </summary>
public class PrimaryCollectionSettings : SettingsForm, IDisposable
{
    /// <summary>
    /// SVG path markup passed to MudBlazor Icon parameters. The help and open-in-new strings are
    /// used the same way.
    /// </summary>
    private const string CollectionsIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M4 6H2v14c0 1.1.9 2 2 2h14v-2H4V6z\"/><path d=\"M20 2H8c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V4c0-1.1-.9-2-2-2zm0 10l-2.5-1.5L15 12V4h5v8z\"/>";

    private const string HelpIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M11 18h2v-2h-2v2zm1-16C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.41 0-8-3.59-8-8s3.59-8 8-8 8 3.59 8 8-3.59 8-8 8zm0-14c-2.21 0-4 1.79-4 4h2c0-1.1.9-2 2-2s2 .9 2 2c0 2-3 1.75-3 5h2c0-2.25 3-2.5 3-5 0-2.21-1.79-4-4-4z\"/>";

    private const string OpenInNewIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 19H5V5h7V3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2v-7h-2v7zM14 3v2h3.59l-9.83 9.83 1.41 1.41L19 6.41V10h2V3h-7z\"/>";

    /// <summary>
    /// Supplies OrganizationSettings, the fallback for every property getter, and serves as the
    /// binding context set in OnInitialized.
    /// </summary>
    [Inject]
    private IBaseAppConfigurationViewModel viewModel { get; set; } = default!;

    /// <summary>
    /// Each sub-setting here is edited in place. A null sub-setting disables that option's editor,
    /// and the property setters then ignore writes.
    /// </summary>
    [Parameter, EditorRequired]
    public RemoteAppSettingsDM EffectiveAppSettings { get; set; } = default!;

    /// <summary>
    /// Forwarded unchanged to every setting component in BuildPaperContent.
    /// </summary>
    [Parameter]
    public bool ForGroupSettings { get; set; } = false;

    /// <summary>
    /// Starts as an unrendered instance so SharePointUrlInvalid can read Error before the first
    /// render. The reference capture in BuildSharePointUrlField then replaces it with the live
    /// field.
    /// </summary>
    private MudTextField<string> _sharePointUrlRef = new();

    /// <summary>
    /// Passed as Category to every setting component, so all options on this form share one
    /// category.
    /// </summary>
    private SettingsCategoriesDM _category = SettingsCategoriesDM.Collections;

    /// <summary>
    /// Fallback chain example: if EffectiveAppSettings.AutoTagImages is null but the organization
    /// value is true, the getter returns true. If both are null, it returns false.
    /// </summary>
    private bool AutoTagImages
    {
        get => EffectiveAppSettings?.AutoTagImages?.EffectiveValue ?? viewModel.OrganizationSettings.AutoTagImages?.EffectiveValue ?? false;
        set
        {
            // Writes are dropped silently when the sub-setting is null, which matches the control
            // being disabled in that case.
            if (EffectiveAppSettings?.AutoTagImages != null)
                EffectiveAppSettings.AutoTagImages.EffectiveValue = value;
        }
    }

    private bool EnableLocationOnImages
    {
        get => EffectiveAppSettings?.EnableLocationOnImages?.EffectiveValue ?? viewModel.OrganizationSettings.EnableLocationOnImages?.EffectiveValue ?? false;
        set
        {
            if (EffectiveAppSettings?.EnableLocationOnImages != null)
                EffectiveAppSettings.EnableLocationOnImages.EffectiveValue = value;
        }
    }

    /// <summary>
    /// Same pattern as AutoTagImages, but the final default is CameraFlashDM.Auto instead of false.
    /// </summary>
    private CameraFlashDM AllowFlashWhenTakingImages
    {
        get => EffectiveAppSettings?.AllowFlashWhenTakingImages?.EffectiveValue ?? viewModel.OrganizationSettings.AllowFlashWhenTakingImages?.EffectiveValue ?? CameraFlashDM.Auto;
        set
        {
            if (EffectiveAppSettings?.AllowFlashWhenTakingImages != null)
                EffectiveAppSettings.AllowFlashWhenTakingImages.EffectiveValue = value;
        }
    }

    /// <summary>
    /// Falls back to CollectionsTerm.Cases when neither the effective nor the organization value is
    /// set.
    /// </summary>
    private CollectionsTerm CollectionsTerm
    {
        get => EffectiveAppSettings?.CollectionsTerm?.EffectiveValue ?? viewModel.OrganizationSettings.CollectionsTerm?.EffectiveValue ?? CollectionsTerm.Cases;
        set
        {
            if (EffectiveAppSettings?.CollectionsTerm != null)
                EffectiveAppSettings.CollectionsTerm.EffectiveValue = value;
        }
    }

    /// <summary>
    /// Falls back to an empty string, so the text field and the link's Href always receive a
    /// non-null value.
    /// </summary>
    private string KnowledgeCaptureDriveUrl
    {
        get => EffectiveAppSettings?.KnowledgeCaptureDriveUrl?.EffectiveValue ?? viewModel.OrganizationSettings.KnowledgeCaptureDriveUrl?.EffectiveValue ?? string.Empty;
        set
        {
            if (EffectiveAppSettings?.KnowledgeCaptureDriveUrl != null)
                EffectiveAppSettings.KnowledgeCaptureDriveUrl.EffectiveValue = value;
        }
    }

    /// <summary>
    /// The read and write permission flags below both default to false and follow the same
    /// read-fallback and guarded-write rule.
    /// </summary>
    private bool UseOnlyDelegatedPermissionsForSharePointRead
    {
        get => EffectiveAppSettings?.UseOnlyDelegatedPermissionsForSharePointRead?.EffectiveValue ?? viewModel.OrganizationSettings.UseOnlyDelegatedPermissionsForSharePointRead?.EffectiveValue ?? false;
        set
        {
            if (EffectiveAppSettings?.UseOnlyDelegatedPermissionsForSharePointRead != null)
                EffectiveAppSettings.UseOnlyDelegatedPermissionsForSharePointRead.EffectiveValue = value;
        }
    }

    private bool UseOnlyDelegatedPermissionsForSharePointWrite
    {
        get => EffectiveAppSettings?.UseOnlyDelegatedPermissionsForSharePointWrite?.EffectiveValue ?? viewModel.OrganizationSettings.UseOnlyDelegatedPermissionsForSharePointWrite?.EffectiveValue ?? false;
        set
        {
            if (EffectiveAppSettings?.UseOnlyDelegatedPermissionsForSharePointWrite != null)
                EffectiveAppSettings.UseOnlyDelegatedPermissionsForSharePointWrite.EffectiveValue = value;
        }
    }

    /// <summary>
    /// Reads only the effective value, not the organization fallback. If the effective URL is null
    /// while the organization URL is set, the field shows the organization URL but this still
    /// returns true. It is also true whenever the live text field reports a validation error.
    /// </summary>
    private bool SharePointUrlInvalid => _sharePointUrlRef.Error || string.IsNullOrEmpty(EffectiveAppSettings?.KnowledgeCaptureDriveUrl?.EffectiveValue);

    /// <summary>
    /// Sequence numbers are literal constants so the renderer can match frames across renders.
    /// Nested fragments start their own numbering in their own lambda.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudForm>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(form =>
        {
            form.OpenComponent<MudPaper>(2);
            form.AddAttribute(3, "Class", "pa-4");
            form.AddAttribute(4, "ChildContent", (RenderFragment)BuildPaperContent);
            form.CloseComponent();
        }));
        // FormRef is assigned only once the MudForm has rendered, so it is not available during
        // the first BuildRenderTree pass.
        builder.AddComponentReferenceCapture(5, reference => FormRef = (MudForm)reference);
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders a title, then the options in a fixed order. Each component receives the raw
    /// sub-setting (possibly null), a configuration key string, the shared category and the group
    /// flag. Boolean options get Checked from the fallback property and write back through its
    /// setter.
    /// </summary>
    private void BuildPaperContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SettingsTitle>(0);
        builder.AddAttribute(1, "Title", Strings.Collections);
        builder.AddAttribute(2, "Icon", CollectionsIcon);
        builder.CloseComponent();

        builder.OpenComponent<BooleanSetting>(3);
        builder.AddAttribute(4, "EffectiveAppSetting", EffectiveAppSettings?.AutoTagImages);
        builder.AddAttribute(5, "Key", "KnowledgeCollectionServiceSettings:AutoTagImages");
        builder.AddAttribute(6, "Category", _category);
        builder.AddAttribute(7, "Label", Strings.AutoTagImages);
        builder.AddAttribute(8, "ForGroupSettings", ForGroupSettings);
        builder.AddAttribute(9, "Checked", AutoTagImages);
        // Creating the callback with this as receiver makes Blazor re-render this component after
        // the change, so the getter's new value is shown.
        builder.AddAttribute(10, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => AutoTagImages = value));
        builder.CloseComponent();

        builder.OpenComponent<BooleanSetting>(11);
        builder.AddAttribute(12, "EffectiveAppSetting", EffectiveAppSettings?.EnableLocationOnImages);
        builder.AddAttribute(13, "Key", "KnowledgeCollectionServiceSettings:EnableLocationOnImages");
        builder.AddAttribute(14, "Category", _category);
        builder.AddAttribute(15, "Label", Strings.EnableLocationOnImages);
        builder.AddAttribute(16, "ForGroupSettings", ForGroupSettings);
        builder.AddAttribute(17, "Checked", EnableLocationOnImages);
        builder.AddAttribute(18, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => EnableLocationOnImages = value));
        builder.CloseComponent();

        // The generic setting item takes ChildContent instead of a Label, so the select itself
        // comes from BuildFlashSelection.
        builder.OpenComponent<AppConfigurationSettingItem.AppConfigurationSettingItem<CameraFlashDM>>(19);
        builder.AddAttribute(20, "EffectiveAppSetting", EffectiveAppSettings?.AllowFlashWhenTakingImages);
        builder.AddAttribute(21, "Key", "KnowledgeCollectionServiceSettings:AllowFlashWhenTakingImages");
        builder.AddAttribute(22, "Category", _category);
        builder.AddAttribute(23, "ForGroupSettings", ForGroupSettings);
        builder.AddAttribute(24, "Class", "mt-2");
        builder.AddAttribute(25, "ChildContent", (RenderFragment)BuildFlashSelection);
        builder.CloseComponent();

        builder.OpenComponent<AppConfigurationSettingItem.AppConfigurationSettingItem<CollectionsTerm>>(26);
        builder.AddAttribute(27, "EffectiveAppSetting", EffectiveAppSettings?.CollectionsTerm);
        builder.AddAttribute(28, "Key", "KnowledgeCollectionServiceSettings:CollectionsTerm");
        builder.AddAttribute(29, "Category", _category);
        builder.AddAttribute(30, "ForGroupSettings", ForGroupSettings);
        builder.AddAttribute(31, "Class", "mt-2");
        builder.AddAttribute(32, "ChildContent", (RenderFragment)BuildCollectionsTermSelection);
        builder.CloseComponent();

        // Uses the string-typed item with the URL field and open button from
        // BuildSharePointUrlField as its content.
        builder.OpenComponent<AppConfigurationSettingItem.AppConfigurationSettingItem<string>>(33);
        builder.AddAttribute(34, "EffectiveAppSetting", EffectiveAppSettings?.KnowledgeCaptureDriveUrl);
        builder.AddAttribute(35, "Key", "KnowledgeCollectionServiceSettings:KnowledgeCaptureDriveId");
        builder.AddAttribute(36, "Category", _category);
        builder.AddAttribute(37, "ForGroupSettings", ForGroupSettings);
        builder.AddAttribute(38, "Class", "mt-6");
        builder.AddAttribute(39, "ChildContent", (RenderFragment)BuildSharePointUrlField);
        builder.CloseComponent();

        builder.OpenComponent<BooleanSetting>(40);
        builder.AddAttribute(41, "EffectiveAppSetting", EffectiveAppSettings?.UseOnlyDelegatedPermissionsForSharePointRead);
        builder.AddAttribute(42, "Key", "KnowledgeCollectionServiceSettings:UseOnlyDelegatedPermissionsForSharePointRead");
        builder.AddAttribute(43, "Category", _category);
        builder.AddAttribute(44, "Label", Strings.UseOnlyDelegatedPermissionsForSharePointRead);
        builder.AddAttribute(45, "ForGroupSettings", ForGroupSettings);
        builder.AddAttribute(46, "Checked", UseOnlyDelegatedPermissionsForSharePointRead);
        builder.AddAttribute(47, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => UseOnlyDelegatedPermissionsForSharePointRead = value));
        builder.CloseComponent();

        builder.OpenComponent<BooleanSetting>(48);
        builder.AddAttribute(49, "EffectiveAppSetting", EffectiveAppSettings?.UseOnlyDelegatedPermissionsForSharePointWrite);
        builder.AddAttribute(50, "Key", "KnowledgeCollectionServiceSettings:UseOnlyDelegatedPermissionsForSharePointWrite");
        builder.AddAttribute(51, "Category", _category);
        builder.AddAttribute(52, "Label", Strings.UseOnlyDelegatedPermissionsForSharePointWrite);
        builder.AddAttribute(53, "ForGroupSettings", ForGroupSettings);
        builder.AddAttribute(54, "Checked", UseOnlyDelegatedPermissionsForSharePointWrite);
        builder.AddAttribute(55, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => UseOnlyDelegatedPermissionsForSharePointWrite = value));
        builder.CloseComponent();
    }

    /// <summary>
    /// Offers only the Disabled and Auto choices for the flash setting, shown in a single row.
    /// </summary>
    private void BuildFlashSelection(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddAttribute(1, "Class", "mt-2");
        builder.AddAttribute(2, "Row", true);
        builder.AddAttribute(3, "AlignItems", AlignItems.Center);
        builder.AddAttribute(4, "Spacing", 1);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<MudSelect<CameraFlashDM>>(6);
            stack.AddAttribute(7, "Label", Strings.CameraFlash);
            stack.AddAttribute(8, "Variant", Variant.Outlined);
            // Disabled exactly when the setter would ignore writes, so the select cannot show an
            // edit that is never stored.
            stack.AddAttribute(9, "Disabled", EffectiveAppSettings?.AllowFlashWhenTakingImages == null);
            stack.AddAttribute(10, "Value", AllowFlashWhenTakingImages);
            // The selected value flows back through AllowFlashWhenTakingImages, which writes into
            // EffectiveAppSettings.
            stack.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<CameraFlashDM>(this, value => AllowFlashWhenTakingImages = value));
            stack.AddAttribute(12, "ChildContent", (RenderFragment)(items =>
            {
                items.OpenComponent<MudSelectItem<CameraFlashDM>>(13);
                items.AddAttribute(14, "Value", CameraFlashDM.Disabled);
                items.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, Strings.Disabled)));
                items.CloseComponent();

                items.OpenComponent<MudSelectItem<CameraFlashDM>>(17);
                items.AddAttribute(18, "Value", CameraFlashDM.Auto);
                items.AddAttribute(19, "ChildContent", (RenderFragment)(text => text.AddContent(20, Strings.Auto)));
                items.CloseComponent();
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds a select with five term choices, plus a help button whose tooltip holds the
    /// descriptor help text.
    /// </summary>
    private void BuildCollectionsTermSelection(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddAttribute(1, "Class", "mt-2");
        builder.AddAttribute(2, "Row", true);
        builder.AddAttribute(3, "AlignItems", AlignItems.Center);
        builder.AddAttribute(4, "Spacing", 1);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<MudSelect<CollectionsTerm>>(6);
            stack.AddAttribute(7, "Label", Strings.CollectionsLabelDescriptor);
            stack.AddAttribute(8, "Variant", Variant.Outlined);
            // As with the flash select, the editor is disabled when the effective sub-setting is
            // null.
            stack.AddAttribute(9, "Disabled", EffectiveAppSettings?.CollectionsTerm == null);
            stack.AddAttribute(10, "Value", CollectionsTerm);
            stack.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<CollectionsTerm>(this, value => CollectionsTerm = value));
            stack.AddAttribute(12, "ChildContent", (RenderFragment)(items =>
            {
                items.OpenComponent<MudSelectItem<CollectionsTerm>>(13);
                items.AddAttribute(14, "Value", CollectionsTerm.Cases);
                items.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, Strings.CasesTerm)));
                items.CloseComponent();

                items.OpenComponent<MudSelectItem<CollectionsTerm>>(17);
                items.AddAttribute(18, "Value", CollectionsTerm.Tickets);
                items.AddAttribute(19, "ChildContent", (RenderFragment)(text => text.AddContent(20, Strings.TicketsTerm)));
                items.CloseComponent();

                items.OpenComponent<MudSelectItem<CollectionsTerm>>(21);
                items.AddAttribute(22, "Value", CollectionsTerm.Collections);
                items.AddAttribute(23, "ChildContent", (RenderFragment)(text => text.AddContent(24, Strings.CollectionsTerm)));
                items.CloseComponent();

                items.OpenComponent<MudSelectItem<CollectionsTerm>>(25);
                items.AddAttribute(26, "Value", CollectionsTerm.Inspections);
                items.AddAttribute(27, "ChildContent", (RenderFragment)(text => text.AddContent(28, Strings.InspectionsTerm)));
                items.CloseComponent();

                items.OpenComponent<MudSelectItem<CollectionsTerm>>(29);
                items.AddAttribute(30, "Value", CollectionsTerm.Surveys);
                items.AddAttribute(31, "ChildContent", (RenderFragment)(text => text.AddContent(32, Strings.SurveysTerm)));
                items.CloseComponent();
            }));
            stack.CloseComponent();

            // The tooltip sits to the right of the select, limited to 200px wide with word
            // breaking, so long help text wraps.
            stack.OpenComponent<MudTooltip>(33);
            stack.AddAttribute(34, "Placement", Placement.Right);
            stack.AddAttribute(35, "Style", "max-width: 200px");
            // Set so that clicking the help icon button shows the tooltip.
            stack.AddAttribute(36, "ShowOnClick", true);
            stack.AddAttribute(37, "ChildContent", (RenderFragment)(anchor =>
            {
                anchor.OpenComponent<MudIconButton>(38);
                anchor.AddAttribute(39, "Icon", HelpIcon);
                anchor.AddAttribute(40, "Size", Size.Large);
                anchor.AddAttribute(41, "Color", Color.Info);
                anchor.CloseComponent();
            }));
            stack.AddAttribute(42, "TooltipContent", (RenderFragment)(tooltip =>
            {
                tooltip.OpenComponent<MudText>(43);
                tooltip.AddAttribute(44, "Style", "word-break: break-word");
                tooltip.AddAttribute(45, "Typo", Typo.body2);
                tooltip.AddAttribute(46, "ChildContent", (RenderFragment)(text => text.AddContent(47, Strings.CollectionsLabelDescriptorHelp)));
                tooltip.CloseComponent();
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the URL text field and a button that opens the current URL in a new browsing
    /// context. The two sit in one row aligned to the top.
    /// </summary>
    private void BuildSharePointUrlField(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddAttribute(1, "Row", true);
        builder.AddAttribute(2, "AlignItems", AlignItems.Start);
        builder.AddAttribute(3, "Spacing", 1);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<MudTextField<string>>(5);
            // The value is in milliseconds, so ValueChanged fires only after input pauses for
            // 200ms. The d suffix makes the boxed value a double, matching the parameter type.
            stack.AddAttribute(6, "DebounceInterval", 200d);
            stack.AddAttribute(7, "Variant", Variant.Outlined);
            // MudBlazor's Validation parameter accepts a function returning error messages. An
            // empty result counts as valid, and any message sets the field's Error.
            stack.AddAttribute(8, "Validation", (object)new Func<string, IEnumerable<string>>(UrlFieldCheck));
            stack.AddAttribute(9, "Label", Strings.SharePointDocumentLibraryUrl);
            // Editing is allowed only when the effective URL sub-setting exists, matching the
            // guarded setter.
            stack.AddAttribute(10, "Disabled", EffectiveAppSettings?.KnowledgeCaptureDriveUrl == null);
            stack.AddAttribute(11, "Class", "mt-6");
            stack.AddAttribute(12, "Margin", Margin.Dense);
            stack.AddAttribute(13, "Value", KnowledgeCaptureDriveUrl);
            stack.AddAttribute(14, "ValueChanged", EventCallback.Factory.Create<string>(this, value => KnowledgeCaptureDriveUrl = value));
            // Replaces the placeholder from the field initializer, so SharePointUrlInvalid reads
            // the rendered field's Error from then on.
            stack.AddComponentReferenceCapture(15, reference => _sharePointUrlRef = (MudTextField<string>)reference);
            stack.CloseComponent();

            stack.OpenComponent<MudIconButton>(16);
            stack.AddAttribute(17, "Icon", OpenInNewIcon);
            // Href uses the fallback value, so an inherited organization URL is still the link
            // target.
            stack.AddAttribute(18, "Href", KnowledgeCaptureDriveUrl);
            stack.AddAttribute(19, "Target", "_blank");
            // The link button is disabled when the URL is invalid or there is no effective URL
            // sub-setting, as in the null-effective example at SharePointUrlInvalid.
            stack.AddAttribute(20, "Disabled", SharePointUrlInvalid || EffectiveAppSettings?.KnowledgeCaptureDriveUrl == null);
            stack.AddAttribute(21, "Size", Size.Large);
            stack.AddAttribute(22, "Class", "mt-6");
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Registers tracking under the forms and collectionSettings names, then sets the view model as
    /// the binding context. Both helpers come from SettingsForm.
    /// </summary>
    protected override void OnInitialized()
    {
        InitializeTracking("forms", "collectionSettings");

        SetBindingContext(viewModel);
    }

    /// <summary>
    /// Hides the base method with new, so this is the method reached through this class's
    /// IDisposable. It only forwards to base.Dispose.
    /// </summary>
    public new void Dispose()
    {
        base.Dispose();
    }

    private IEnumerable<string> UrlFieldCheck(string arg)
    {
        var validation = new List<string>();
        if (!string.IsNullOrEmpty(arg))
        {
            try
            {
                //try to create a url out of given input
                Uri test = new(arg);
            }
            catch (Exception)
            {
                validation.Add(Strings.InvalidUrl);
            }
        }
        // Returns at most one message, since only a single check runs.
        return validation;
    }
}
