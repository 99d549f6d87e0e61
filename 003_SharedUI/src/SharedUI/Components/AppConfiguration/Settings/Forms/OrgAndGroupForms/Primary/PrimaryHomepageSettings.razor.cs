/*
 * Renders the homepage layout settings form: a titled paper holding one setting item for the
 * homepage customization key. Inside that item are three lists of homepage components (search bar,
 * action buttons, widgets), with one toggle per entry. Each list comes from the effective settings
 * parameter when that is set, and otherwise from the injected view model's settings. A toggle
 * writes straight into its entry's Enabled flag, and the next render shows the primary-input
 * picker only while every search bar entry is enabled. Every toggle is disabled when the effective
 * app settings carry no homepage customization JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Components.SettingComponents;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Models = Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Forms.OrgAndGroupForms.Primary
{

    /// <summary>
    /// Form for the homepage section of the settings, built in code through BuildRenderTree rather
    /// than markup, with disposal passed through to the base form.
    /// </summary>
    public class PrimaryHomepageSettings : SettingsForm, IDisposable
    {
        /// <summary>
        /// The same key goes to the outer setting item and to every boolean toggle, so the toggles
        /// and the item all refer to one stored setting.
        /// </summary>
        private const string HomepageCustomizationKey = "UserInterface:HomepageCustomization";
        /// <summary>
        /// Shared spacing class for the three section headings, so they stay visually alike.
        /// </summary>
        private const string SectionTitleClass = "mt-6 mb-3";
        private const string SectionTitleStyle = "font-weight:bold;";

        [Inject] private IBaseAppConfigurationViewModel viewModel { get; set; } = default!;
        /// <summary>
        /// Category handed to the outer setting item; it is the same for every render.
        /// </summary>
        SettingsCategoriesDM _category = SettingsCategoriesDM.Homepage;

        [Parameter, EditorRequired]
        public RemoteAppSettingsDM EffectiveAppSettings { get; set; } = null!;

        [Parameter, EditorRequired]
        public HomePageCustomizationSettingsDM EffectiveHomePageCustomizationSettings { get; set; } = null!;

        /// <summary>
        /// Passed unchanged to the outer setting item, so this form itself renders the same for
        /// group and organization settings.
        /// </summary>
        [Parameter]
        public bool ForGroupSettings { get; set; }


        /// <summary>
        /// The getter falls back to the view model's list when the effective settings object is
        /// null. The setter writes only when both the effective object and its current list are
        /// non-null; in every other case the assigned value is dropped.
        /// </summary>
        List<HomePageComponentDM> SearchBar
        {
            get => EffectiveHomePageCustomizationSettings?.SearchBar ?? viewModel.HomePageCustomizationSettings.SearchBar;
            set
            {
                if (EffectiveHomePageCustomizationSettings?.SearchBar != null)
                {
                    EffectiveHomePageCustomizationSettings.SearchBar = value;
                }
            }
        }

        /// <summary>
        /// Maps the boolean AskIdaPrimary flag to the two-value enum: true gives AskIda and false
        /// gives Search, in both branches. Values come from the effective settings when present,
        /// else from the view model.
        /// </summary>
        Models.SearchBarPrimaryInputDM SearchBarPrimaryInput
        {
            get
            {
                if (EffectiveHomePageCustomizationSettings != null)
                {
                    return EffectiveHomePageCustomizationSettings.AskIdaPrimary ? Models.SearchBarPrimaryInputDM.AskIda : Models.SearchBarPrimaryInputDM.Search;
                }

                return !viewModel.HomePageCustomizationSettings.AskIdaPrimary ? Models.SearchBarPrimaryInputDM.Search : Models.SearchBarPrimaryInputDM.AskIda;
            }
            // Only the effective settings are changed. With no effective object the selection is
            // not stored, so the picker shows the view model's value again on the next render.
            set
            {
                if (EffectiveHomePageCustomizationSettings != null)
                {
                    EffectiveHomePageCustomizationSettings.AskIdaPrimary = value == Models.SearchBarPrimaryInputDM.AskIda;
                }
            }
        }
        /// <summary>
        /// Same read fallback and guarded write as SearchBar, applied to the action button list.
        /// </summary>
        List<HomePageComponentDM> ActionButtons
        {
            get => EffectiveHomePageCustomizationSettings?.ActionButtons ?? viewModel.HomePageCustomizationSettings.ActionButtons;
            set
            {
                if (EffectiveHomePageCustomizationSettings?.ActionButtons != null)
                {
                    EffectiveHomePageCustomizationSettings.ActionButtons = value;
                }
            }
        }
        /// <summary>
        /// Same read fallback and guarded write as SearchBar, applied to the widget list.
        /// </summary>
        List<HomePageComponentDM> Widgets
        {
            get => EffectiveHomePageCustomizationSettings?.Widgets ?? viewModel.HomePageCustomizationSettings.Widgets;
            set
            {
                if (EffectiveHomePageCustomizationSettings?.Widgets != null)
                {
                    EffectiveHomePageCustomizationSettings.Widgets = value;
                }
            }
        }

        /// <summary>
        /// Sequence numbers are fixed literals that Blazor's diff uses to match frames between
        /// renders. Keep each one constant for its frame and never compute them, or components lose
        /// state and re-render wrongly.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudForm>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(formBuilder =>
            {
                formBuilder.OpenComponent<MudPaper>(2);
                formBuilder.AddComponentParameter(3, "Class", "pa-4");
                formBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(paperBuilder =>
                {
                    paperBuilder.OpenComponent<SettingsTitle>(5);
                    paperBuilder.AddComponentParameter(6, "Title", Strings.HomepageLayout);
                    // Raw SVG path markup for the title icon, passed as a plain string.
                    paperBuilder.AddComponentParameter(7, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 20v-6h4v6h5v-8h3L12 3 2 12h3v8z\"/>");
                    paperBuilder.CloseComponent();
                    paperBuilder.AddMarkupContent(8, "\r\n\r\n        ");

                    paperBuilder.OpenComponent<AppConfigurationSettingItem.AppConfigurationSettingItem<string>>(9);
                    // Null when EffectiveAppSettings is null or has no homepage JSON. The same
                    // null check disables every toggle below.
                    paperBuilder.AddComponentParameter(10, "EffectiveAppSetting", EffectiveAppSettings?.HomepageCustomizationJson);
                    paperBuilder.AddComponentParameter(11, "Key", HomepageCustomizationKey);
                    paperBuilder.AddComponentParameter(12, "Category", _category);
                    paperBuilder.AddComponentParameter(13, "ForGroupSettings", ForGroupSettings);
                    paperBuilder.AddComponentParameter(14, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<MudText>(15);
                        itemBuilder.AddComponentParameter(16, "Class", "mb-6");
                        itemBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(textBuilder =>
                        {
                            textBuilder.AddContent(18, Strings.SelectHomepageElements);
                        }));
                        itemBuilder.CloseComponent();
                        itemBuilder.AddMarkupContent(19, "\r\n                ");

                        itemBuilder.OpenComponent<MudText>(20);
                        itemBuilder.AddComponentParameter(21, "Class", SectionTitleClass);
                        itemBuilder.AddComponentParameter(22, "Typo", Typo.subtitle1);
                        itemBuilder.AddComponentParameter(23, "Style", SectionTitleStyle);
                        itemBuilder.AddAttribute(24, "ChildContent", (RenderFragment)(textBuilder =>
                        {
                            textBuilder.AddContent(25, Strings.SearchBar);
                        }));
                        itemBuilder.CloseComponent();
                        itemBuilder.AddMarkupContent(26, "\r\n                ");

                        // The three Collection blocks differ only in their list and sequence
                        // numbers, so a change to one item template usually has to be copied to
                        // the other two.
                        itemBuilder.OpenComponent<Collection<HomePageComponentDM>>(27);
                        itemBuilder.AddComponentParameter(28, "Items", (IEnumerable<HomePageComponentDM>)SearchBar);
                        itemBuilder.AddComponentParameter(29, "Spacing", 1);
                        itemBuilder.AddAttribute(30, "ItemTemplate", (RenderFragment<HomePageComponentDM>)(setting => settingBuilder =>
                        {
                            settingBuilder.OpenComponent<BooleanSettingComponent>(31);
                            settingBuilder.AddComponentParameter(32, "Id", BuildId(setting.Name));
                            settingBuilder.AddComponentParameter(33, "Key", HomepageCustomizationKey);
                            settingBuilder.AddComponentParameter(34, "Label", HomePageCustomizationSettingsDM.HomepageComponentTitle(setting.Name));
                            // True when EffectiveAppSettings is null or its homepage JSON is null,
                            // so the level has no stored value to edit.
                            settingBuilder.AddComponentParameter(35, "Disabled", EffectiveAppSettings?.HomepageCustomizationJson == null);
                            settingBuilder.AddComponentParameter(36, "Checked", setting.Enabled);
                            // The callback changes the list entry object in place. Because the
                            // receiver is this component, Blazor re-renders it afterwards, and
                            // that is what re-runs the All check below.
                            settingBuilder.AddComponentParameter(37, "CheckedChanged", EventCallback.Factory.Create<bool>(this, (bool value) => setting.Enabled = value));
                            settingBuilder.CloseComponent();
                        }));
                        itemBuilder.CloseComponent();

                        // All returns true for an empty list, so the picker also shows when the
                        // search bar has no entries. Example: three entries, all enabled, shows
                        // the picker; switching one off hides it on the next render.
                        if (SearchBar.All(hpc => hpc.Enabled))
                        {
                            itemBuilder.OpenComponent<MudStack>(38);
                            itemBuilder.AddComponentParameter(39, "Class", "mt-2");
                            itemBuilder.AddComponentParameter(40, "Row", true);
                            itemBuilder.AddComponentParameter(41, "AlignItems", (AlignItems?)AlignItems.Center);
                            itemBuilder.AddComponentParameter(42, "Spacing", 1);
                            // The picker is built in its own method as a separate fragment, and
                            // its frames use sequence numbers 44 to 59 so they don't clash with
                            // the numbers around it.
                            itemBuilder.AddAttribute(43, "ChildContent", (RenderFragment)BuildPrimaryInputSelect);
                            itemBuilder.CloseComponent();
                        }

                        itemBuilder.OpenComponent<MudText>(60);
                        itemBuilder.AddComponentParameter(61, "Class", SectionTitleClass);
                        itemBuilder.AddComponentParameter(62, "Typo", Typo.subtitle1);
                        itemBuilder.AddComponentParameter(63, "Style", SectionTitleStyle);
                        itemBuilder.AddAttribute(64, "ChildContent", (RenderFragment)(textBuilder =>
                        {
                            textBuilder.AddContent(65, Strings.ActionButtons);
                        }));
                        itemBuilder.CloseComponent();
                        itemBuilder.AddMarkupContent(66, "\r\n                ");

                        itemBuilder.OpenComponent<Collection<HomePageComponentDM>>(67);
                        itemBuilder.AddComponentParameter(68, "Items", (IEnumerable<HomePageComponentDM>)ActionButtons);
                        itemBuilder.AddComponentParameter(69, "Spacing", 1);
                        itemBuilder.AddAttribute(70, "ItemTemplate", (RenderFragment<HomePageComponentDM>)(setting => settingBuilder =>
                        {
                            // Same toggle wiring as the search bar template: id and label come
                            // from the entry name, and a change writes Enabled on the entry.
                            settingBuilder.OpenComponent<BooleanSettingComponent>(71);
                            settingBuilder.AddComponentParameter(72, "Id", BuildId(setting.Name));
                            settingBuilder.AddComponentParameter(73, "Key", HomepageCustomizationKey);
                            settingBuilder.AddComponentParameter(74, "Label", HomePageCustomizationSettingsDM.HomepageComponentTitle(setting.Name));
                            settingBuilder.AddComponentParameter(75, "Disabled", EffectiveAppSettings?.HomepageCustomizationJson == null);
                            settingBuilder.AddComponentParameter(76, "Checked", setting.Enabled);
                            settingBuilder.AddComponentParameter(77, "CheckedChanged", EventCallback.Factory.Create<bool>(this, (bool value) => setting.Enabled = value));
                            settingBuilder.CloseComponent();
                        }));
                        itemBuilder.CloseComponent();
                        itemBuilder.AddMarkupContent(78, "\r\n                ");

                        itemBuilder.OpenComponent<MudText>(79);
                        itemBuilder.AddComponentParameter(80, "Class", SectionTitleClass);
                        itemBuilder.AddComponentParameter(81, "Typo", Typo.subtitle1);
                        itemBuilder.AddComponentParameter(82, "Style", SectionTitleStyle);
                        itemBuilder.AddAttribute(83, "ChildContent", (RenderFragment)(textBuilder =>
                        {
                            textBuilder.AddContent(84, Strings.Widgets);
                        }));
                        itemBuilder.CloseComponent();
                        itemBuilder.AddMarkupContent(85, "\r\n                ");

                        itemBuilder.OpenComponent<Collection<HomePageComponentDM>>(86);
                        itemBuilder.AddComponentParameter(87, "Items", (IEnumerable<HomePageComponentDM>)Widgets);
                        itemBuilder.AddComponentParameter(88, "Spacing", 1);
                        itemBuilder.AddAttribute(89, "ItemTemplate", (RenderFragment<HomePageComponentDM>)(setting => settingBuilder =>
                        {
                            // Same toggle wiring as the other two lists, applied to widget
                            // entries.
                            settingBuilder.OpenComponent<BooleanSettingComponent>(90);
                            settingBuilder.AddComponentParameter(91, "Id", BuildId(setting.Name));
                            settingBuilder.AddComponentParameter(92, "Key", HomepageCustomizationKey);
                            settingBuilder.AddComponentParameter(93, "Label", HomePageCustomizationSettingsDM.HomepageComponentTitle(setting.Name));
                            settingBuilder.AddComponentParameter(94, "Disabled", EffectiveAppSettings?.HomepageCustomizationJson == null);
                            settingBuilder.AddComponentParameter(95, "Checked", setting.Enabled);
                            settingBuilder.AddComponentParameter(96, "CheckedChanged", EventCallback.Factory.Create<bool>(this, (bool value) => setting.Enabled = value));
                            settingBuilder.CloseComponent();
                        }));
                        itemBuilder.CloseComponent();
                    }));
                    paperBuilder.CloseComponent();
                }));
                formBuilder.CloseComponent();
            }));
            // Captures the rendered MudForm into FormRef after render, so code outside
            // BuildRenderTree can reach the form instance. The instance is not available during
            // the first BuildRenderTree pass.
            builder.AddComponentReferenceCapture(97, value => FormRef = (MudForm)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the AskIda/Search selector bound to SearchBarPrimaryInput. Choosing an option
        /// goes through that property's setter, so it is stored only when effective settings exist.
        /// </summary>
        private void BuildPrimaryInputSelect(RenderTreeBuilder builder)
        {
            // Disabled when there is no homepage JSON at this level, or when the effective search
            // bar list holds a disabled entry. A missing effective list counts as not disabled
            // because of the false fallback.
            bool disabled = EffectiveAppSettings?.HomepageCustomizationJson == null
                || (EffectiveHomePageCustomizationSettings?.SearchBar?.Any(s => !s.Enabled) ?? false);

            builder.OpenComponent<MudSelect<Models.SearchBarPrimaryInputDM>>(44);
            builder.AddComponentParameter(45, "Label", Strings.PrimaryInput);
            builder.AddComponentParameter(46, "Variant", Variant.Outlined);
            builder.AddComponentParameter(47, "Disabled", disabled);
            // The current value is read through the property, so it shows the view model's flag
            // when no effective settings are set.
            builder.AddComponentParameter(48, "Value", SearchBarPrimaryInput);
            builder.AddComponentParameter(49, "ValueChanged", EventCallback.Factory.Create<Models.SearchBarPrimaryInputDM>(this, value => SearchBarPrimaryInput = value));
            builder.AddAttribute(50, "ChildContent", (RenderFragment)(selectBuilder =>
            {
                // The two options cover both enum values the property getter can return, so the
                // bound value always matches an item.
                selectBuilder.OpenComponent<MudSelectItem<Models.SearchBarPrimaryInputDM>>(51);
                selectBuilder.AddComponentParameter(52, "Value", Models.SearchBarPrimaryInputDM.AskIda);
                selectBuilder.AddComponentParameter(53, "ChildContent", (RenderFragment)(optionBuilder =>
                {
                    optionBuilder.AddContent(54, Strings.AskIda);
                }));
                selectBuilder.CloseComponent();
                selectBuilder.AddMarkupContent(55, "\r\n                            ");
                selectBuilder.OpenComponent<MudSelectItem<Models.SearchBarPrimaryInputDM>>(56);
                selectBuilder.AddComponentParameter(57, "Value", Models.SearchBarPrimaryInputDM.Search);
                selectBuilder.AddComponentParameter(58, "ChildContent", (RenderFragment)(optionBuilder =>
                {
                    optionBuilder.AddContent(59, Strings.Search);
                }));
                selectBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Tracking is set up first, then the injected view model becomes the binding context. Both
        /// run once, before the first render reads the view model through the property fallbacks.
        /// </summary>
        protected override void OnInitialized()
        {
            InitializeTracking("forms", ["homepageSettings"]);
            SetBindingContext(viewModel);
        }

        /// <summary>
        /// Declared with new, so it hides the base Dispose instead of overriding it. A call through
        /// a base-typed reference goes straight to base.Dispose and skips this method.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
        }
    }
}
