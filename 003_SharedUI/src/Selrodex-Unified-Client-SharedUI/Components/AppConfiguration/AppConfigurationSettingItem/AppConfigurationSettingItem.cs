/*
 * Renders a single app-configuration setting row by handing its parameters to one of two item
 * components, chosen by ForGroupSettings. The group variant receives EffectiveAppSetting, Key,
 * Category, the child content and Class. The non-group variant receives only EffectiveAppSetting,
 * Key and the child content. Category and Class therefore have an effect only when
 * ForGroupSettings is true.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Selrodex.UnifiedClient.ViewModels;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.AppConfigurationSettingItem
{
    public class AppConfigurationSettingItem<TItem> : NowComponent
    {
        [Parameter, EditorRequired]
        public EffectiveAppSettingDM<TItem> EffectiveAppSetting { get; set; } = default!;

        [Parameter, EditorRequired]
        public string Key { get; set; } = string.Empty;

        [Parameter, EditorRequired]
        public SettingsCategoriesDM Category { get; set; } = default!;

        [Parameter]
        public string Class { get; set; } = string.Empty;

        [Parameter, EditorRequired]
        public RenderFragment ChildContent { get; set; } = default!;

        /// <summary>
        /// Changes behavior to disable local setting
        /// </summary>
        [Parameter, EditorRequired]
        public bool ForGroupSettings { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // The two branches use separate sequence ranges, 0–5 and 6–9. When ForGroupSettings
            // flips, the renderer sees a different component frame and replaces the child instead
            // of reusing it.
            if (ForGroupSettings)
            {
                __builder.OpenComponent<GroupSettingsAppConfigurationSettingItem<TItem>>(0);
                __builder.AddComponentParameter(1, "EffectiveAppSetting", EffectiveAppSetting);
                __builder.AddComponentParameter(2, "Key", Key);
                __builder.AddComponentParameter(3, "Category", Category);
                // The wrapper's ChildContent is passed on under the parameter name "Content",
                // which is what both target components take.
                __builder.AddComponentParameter(4, "Content", ChildContent);
                __builder.AddComponentParameter(5, "Class", Class);
                __builder.CloseComponent();
            }
            else
            {
                // For a non-group item, Category and Class are not forwarded, so any values set on
                // them are ignored here.
                __builder.OpenComponent<NonGroupSettingsAppConfigurationSettingItem<TItem>>(6);
                __builder.AddComponentParameter(7, "EffectiveAppSetting", EffectiveAppSetting);
                __builder.AddComponentParameter(8, "Key", Key);
                __builder.AddComponentParameter(9, "Content", ChildContent);
                __builder.CloseComponent();
            }
        }


        protected override void OnInitialized()
        {
            InitializeTracking("appConfiguration", [ "settingsItem" ]);
        }
    }
}
