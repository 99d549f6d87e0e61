/*
 * Renders the Reports card of the organization and group settings form: a title with an icon,
 * followed by three boolean switches for call summary, call notes and images. AddBooleanSetting
 * builds each switch as a BooleanSetting with the same category and group flag. The switch reads
 * its checked value from a private property and writes changes back to that property. Each
 * property reads from EffectiveAppSettings first, then from the view model's organization
 * settings, then falls back to false. It writes only when the matching setting object exists. The
 * rendered MudForm is stored in FormRef.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System.Windows.Input;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Components.SettingComponents;
using Selrodex.UnifiedClient.Resources;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Forms.OrgAndGroupForms.Primary
{
    public class PrimaryReportsSettings : SettingsForm, IDisposable
    {
        /// <summary>
        /// SVG markup passed as the icon of the settings title.
        /// </summary>
        private const string ReportsIcon = "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><g><path d=\"M15,3H5C3.9,3,3.01,3.9,3.01,5L3,19c0,1.1,0.89,2,1.99,2H19c1.1,0,2-0.9,2-2V9L15,3z M8,17c-0.55,0-1-0.45-1-1s0.45-1,1-1 s1,0.45,1,1S8.55,17,8,17z M8,13c-0.55,0-1-0.45-1-1s0.45-1,1-1s1,0.45,1,1S8.55,13,8,13z M8,9C7.45,9,7,8.55,7,8s0.45-1,1-1 s1,0.45,1,1S8.55,9,8,9z M14,10V4.5l5.5,5.5H14z\"/></g></g>";

        [Parameter, EditorRequired] public RemoteAppSettingsDM EffectiveAppSettings { get; set; }

        [Parameter] public bool ForGroupSettings { get; set; }

        [Inject] private IBaseAppConfigurationViewModel viewModel { get; set; }

        /// <summary>
        /// The single category sent to all three switches on this card.
        /// </summary>
        SettingsCategoriesDM _category = SettingsCategoriesDM.Reports;


        private bool ReportsIncludeCallSummary
        {
            // Example: with EffectiveAppSettings null and an organization value of true, the
            // switch shows true. BooleanSetting also disables it, because the setting passed to it
            // is null.
            get => EffectiveAppSettings?.ReportsIncludeCallSummary?.EffectiveValue ?? viewModel.OrganizationSettings.ReportsIncludeCallSummary?.EffectiveValue ?? false;
            set
            {
                // When the setting object is absent the new value is dropped, and the getter keeps
                // returning the fallback.
                if (EffectiveAppSettings?.ReportsIncludeCallSummary is not null)
                {
                    EffectiveAppSettings.ReportsIncludeCallSummary.EffectiveValue = value;
                }
            }
        }

        private bool ReportsIncludeCallNotes
        {
            // Same fallback order and write rule as ReportsIncludeCallSummary.
            get => EffectiveAppSettings?.ReportsIncludeCallNotes?.EffectiveValue ?? viewModel.OrganizationSettings.ReportsIncludeCallNotes?.EffectiveValue ?? false;
            set
            {
                if (EffectiveAppSettings?.ReportsIncludeCallNotes is not null)
                {
                    EffectiveAppSettings.ReportsIncludeCallNotes.EffectiveValue = value;
                }
            }
        }

        private bool ReportsIncludeImages
        {
            // Same fallback order and write rule as ReportsIncludeCallSummary.
            get => EffectiveAppSettings?.ReportsIncludeImages?.EffectiveValue ?? viewModel.OrganizationSettings.ReportsIncludeImages?.EffectiveValue ?? false;
            set
            {
                if (EffectiveAppSettings?.ReportsIncludeImages is not null)
                {
                    EffectiveAppSettings.ReportsIncludeImages.EffectiveValue = value;
                }

            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudForm>(0);
            builder.AddAttribute(1, nameof(MudForm.ChildContent), (RenderFragment)(formBuilder =>
            {
                formBuilder.OpenComponent<MudPaper>(2);
                formBuilder.AddAttribute(3, nameof(MudPaper.Class), "pa-4");
                formBuilder.AddAttribute(4, nameof(MudPaper.ChildContent), (RenderFragment)(paperBuilder =>
                {
                    paperBuilder.OpenComponent<SettingsTitle>(5);
                    paperBuilder.AddAttribute(6, "Title", Strings.Reports);
                    paperBuilder.AddAttribute(7, "Icon", ReportsIcon);
                    paperBuilder.CloseComponent();

                    // Sequences 9, 18 and 27 each open a separate region in AddBooleanSetting, so
                    // the inner numbering 0–7 can repeat. The null-conditional passes null when
                    // settings are missing, which disables that switch.
                    AddBooleanSetting(paperBuilder, 9, EffectiveAppSettings?.ReportsIncludeCallSummary, "Reports:IncludeCallSummary",
                        Strings.CallSummary, ReportsIncludeCallSummary, value => ReportsIncludeCallSummary = value);

                    AddBooleanSetting(paperBuilder, 18, EffectiveAppSettings?.ReportsIncludeCallNotes, "Reports:IncludeCallNotes",
                        Strings.CallNotes, ReportsIncludeCallNotes, value => ReportsIncludeCallNotes = value);

                    AddBooleanSetting(paperBuilder, 27, EffectiveAppSettings?.ReportsIncludeImages, "Reports:IncludeImages",
                        Strings.Images, ReportsIncludeImages, value => ReportsIncludeImages = value);
                }));
                formBuilder.CloseComponent();
            }));
            // Placed after the attributes and before the component closes, this capture assigns
            // the rendered MudForm instance to FormRef.
            builder.AddComponentReferenceCapture(35, reference => FormRef = (MudForm)reference);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds one BooleanSetting inside a region opened at the given sequence. isChecked is the
        /// value read from the property at render time, and setChecked is the property setter that
        /// receives changes.
        /// </summary>
        private void AddBooleanSetting(RenderTreeBuilder builder, int sequence, EffectiveAppSettingDM<bool> setting, string key, string label, bool isChecked, Action<bool> setChecked)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<BooleanSetting>(0);
            builder.AddAttribute(1, nameof(BooleanSetting.EffectiveAppSetting), setting);
            builder.AddAttribute(2, nameof(BooleanSetting.Key), key);
            builder.AddAttribute(3, nameof(BooleanSetting.Category), _category);
            builder.AddAttribute(4, nameof(BooleanSetting.Label), label);
            builder.AddAttribute(5, nameof(BooleanSetting.ForGroupSettings), ForGroupSettings);
            builder.AddAttribute(6, nameof(BooleanSetting.Checked), isChecked);
            // Wraps the setter in an EventCallback with this form as receiver, so the switch's
            // change reaches the matching property.
            builder.AddAttribute(7, nameof(BooleanSetting.CheckedChanged), EventCallback.Factory.Create<bool>(this, setChecked));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("forms", "reportsSettings");

            // Runs once before the first render, after tracking is initialized.
            SetBindingContext(viewModel);
        }

        /// <summary>
        /// Hides the inherited Dispose with new. This class's IDisposable implementation maps to
        /// this method, which only forwards to the base.
        /// </summary>
        public new void Dispose() => base.Dispose();

    }
}
