/*
 * Wraps one boolean app setting in the generic boolean setting item and places a
 * BooleanSettingComponent inside it as child content. The item receives the setting, key, category
 * and group flag, and the inner component receives the display texts and the checked state. A
 * toggle travels upward in two steps. The inner component's CheckedChanged sets this component's
 * Checked, which then raises this component's own CheckedChanged to the form that owns the value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Selrodex.UnifiedClient.ViewModels;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Components.SettingComponents
{
	public class BooleanSetting : NowComponent
	{
        /// <summary>
        /// Backing field for Checked. The setter compares against it so the callback fires only on
        /// a real change.
        /// </summary>
        private bool isChecked;
        [Parameter, EditorRequired] public EffectiveAppSettingDM<bool> EffectiveAppSetting { get; set; }
        [Parameter, EditorRequired] public SettingsCategoriesDM Category { get; set; }
		/// <summary>
		/// Used for two-way data binding.
		/// </summary>
        [Parameter]
        public bool Checked
        {
            get => isChecked;
            set
            {
                // Skips the callback when the value is unchanged, for example when a parent
                // re-render passes the same value back down.
                if (isChecked != value)
                {
                    isChecked = value;
                    // The returned task is discarded, so the setter does not wait for the parent's
                    // handler to finish.
                    _ = CheckedChanged.InvokeAsync(isChecked);
                }
            }
        }
        [Parameter] public EventCallback<bool> CheckedChanged { get; set; }
		[Parameter, EditorRequired] public bool ForGroupSettings { get; set; }
        [Parameter] public string Id { get; set; } = string.Empty;
        [Parameter, EditorRequired] public string Key { get; set; } = string.Empty;
        [Parameter, EditorRequired] public string Label { get; set; } = string.Empty;
        [Parameter] public string Tooltip { get; set; } = string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AppConfigurationSettingItem.AppConfigurationSettingItem<bool>>(0);
            builder.AddAttribute(1, "EffectiveAppSetting", EffectiveAppSetting);
            builder.AddAttribute(2, "Key", Key);
            builder.AddAttribute(3, "Category", Category);
            builder.AddAttribute(4, "ForGroupSettings", ForGroupSettings);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<BooleanSettingComponent>(6);
                itemBuilder.AddAttribute(7, nameof(BooleanSettingComponent.Id), Id);
                itemBuilder.AddAttribute(8, nameof(BooleanSettingComponent.Key), Key);
                itemBuilder.AddAttribute(9, nameof(BooleanSettingComponent.Label), Label);
                itemBuilder.AddAttribute(10, nameof(BooleanSettingComponent.Tooltip), Tooltip);
                // A null setting, which the form passes when its settings are missing, renders the
                // switch disabled instead of hiding it.
                itemBuilder.AddAttribute(11, nameof(BooleanSettingComponent.Disabled), EffectiveAppSetting == null);
                itemBuilder.AddAttribute(12, nameof(BooleanSettingComponent.Checked), Checked);
                // Routes the inner switch's change into the Checked setter above, which forwards
                // it to this component's parent.
                itemBuilder.AddAttribute(13, nameof(BooleanSettingComponent.CheckedChanged), EventCallback.Factory.Create<bool>(this, value => Checked = value));
                itemBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

		protected override void OnInitialized()
		{
			// Runs after the first parameters are applied, so Key already holds the parent's value
			// here.
			InitializeTracking("settings", "components", "settingComponents", "booleanSetting", Key);
		}
    }
}
