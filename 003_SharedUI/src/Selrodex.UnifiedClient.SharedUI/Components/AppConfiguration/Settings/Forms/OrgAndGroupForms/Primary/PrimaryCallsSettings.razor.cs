/*
 * Renders the calls section of the organization or group settings form as a hand-built Blazor
 * render tree. Each setting is a private property that reads the supplied effective settings
 * first, then the injected view model's organization settings, then a fixed default, and writes
 * back only into the effective settings object. BuildRenderTree wraps everything in a MudForm and
 * captures its reference, BuildSettings lays out the rows, and feature-gated sections sit inside
 * AuthorizeView components keyed by policy name. Shared helpers open a render region per row so
 * each row numbers its own frames from zero, and they stamp every row with the Calls category and
 * the group flag.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Components.SettingComponents;
using Selrodex.UnifiedClient.SharedUI.Components.Call.Captions;
using Selrodex.UnifiedClient.SharedUI.Shared;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Forms.OrgAndGroupForms.Primary
{
    /// <summary>
    /// Builds on SettingsForm, whose FormRef, tracking and binding-context members this class uses;
    /// the Dispose below forwards to it.
    /// </summary>
    public class PrimaryCallsSettings : SettingsForm, IDisposable
    {
        /// <summary>
        /// Icon markup passed unchanged as the Icon parameter of the Calls title.
        /// </summary>
        private const string CallsIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20.01 15.38c-1.23 0-2.42-.2-3.53-.56-.35-.12-.74-.03-1.01.24l-1.57 1.97c-2.83-1.35-5.48-3.9-6.89-6.83l1.95-1.66c.27-.28.35-.67.24-1.02-.37-1.11-.56-2.3-.56-3.53 0-.54-.45-.99-.99-.99H4.19C3.65 3 3 3.24 3 3.99 3 13.28 10.73 21 20.01 21c.71 0 .99-.63.99-1.18v-3.45c0-.54-.45-.99-.99-.99z\"/>";

        /// <summary>
        /// Icon markup for the help button shown beside the spoken-language picker.
        /// </summary>
        private const string HelpIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M11 18h2v-2h-2v2zm1-16C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.41 0-8-3.59-8-8s3.59-8 8-8 8 3.59 8 8-3.59 8-8 8zm0-14c-2.21 0-4 1.79-4 4h2c0-1.1.9-2 2-2s2 .9 2 2c0 2-3 1.75-3 5h2c0-2.25 3-2.5 3-5 0-2.21-1.79-4-4-4z\"/>";

        /// <summary>
        /// Settings entries resolved for the organization or group being edited; any single entry
        /// may be null, which makes its property setter ignore writes, and several build methods
        /// below also disable or skip the control for it.
        /// </summary>
        [Parameter, EditorRequired]
        public RemoteAppSettingsDM? EffectiveAppSettings { get; set; }
       
        /// <summary>
        /// Forwarded to every BooleanSetting and setting item row so they can tell group editing
        /// from organization editing.
        /// </summary>
        [Parameter] 
        public bool ForGroupSettings { get; set; }

        /// <summary>
        /// Same three-step lookup as every setting property below: the effective entry's value,
        /// else the organization value from the view model, else false. Example:
        /// EffectiveAppSettings has no entry here and the organization value is true, so the toggle
        /// shows true, but a click is discarded by the setter because there is no entry to write
        /// into.
        /// </summary>
        private bool TeamsAdHocCallingEnabled
        {
            get => EffectiveAppSettings?.TeamsAdHocCallingEnabled?.EffectiveValue ?? viewModel.OrganizationSettings.TeamsAdHocCallingEnabled?.EffectiveValue ?? default;
            // Writes only into an existing effective entry; the organization fallback is not
            // written by any setter here, so edits do not reach the view model through these
            // properties.
            set
            {
                if (EffectiveAppSettings?.TeamsAdHocCallingEnabled != null)
                    EffectiveAppSettings.TeamsAdHocCallingEnabled.EffectiveValue = value;
            }
        }

        private bool EndOfCallNotesEnabled
        {
            get => EffectiveAppSettings?.EndOfCallNotesEnabled?.EffectiveValue ?? viewModel.OrganizationSettings.EndOfCallNotesEnabled?.EffectiveValue ?? default;
            set
            {
                if (EffectiveAppSettings?.EndOfCallNotesEnabled != null)
                    EffectiveAppSettings.EndOfCallNotesEnabled.EffectiveValue = value;
            }
        }

        private bool VideoClipsEnabled
        {
            get => EffectiveAppSettings?.VideoClipsEnabled?.EffectiveValue ?? viewModel.OrganizationSettings.VideoClipsEnabled?.EffectiveValue ?? default;
            set
            {
                if (EffectiveAppSettings?.VideoClipsEnabled != null)
                    EffectiveAppSettings.VideoClipsEnabled.EffectiveValue = value;
            }
        }

        private bool FlashlightEnabled
        {
            get => EffectiveAppSettings?.FlashlightEnabled?.EffectiveValue ?? viewModel.OrganizationSettings.FlashlightEnabled?.EffectiveValue ?? default;
            set
            {
                if (EffectiveAppSettings?.FlashlightEnabled != null)
                    EffectiveAppSettings.FlashlightEnabled.EffectiveValue = value;
            }
        }

        private bool ClosedCaptionsEnabled
        {
            get => EffectiveAppSettings?.ClosedCaptionsEnabled?.EffectiveValue ?? viewModel.OrganizationSettings.ClosedCaptionsEnabled?.EffectiveValue ?? default;
            set
            {
                if (EffectiveAppSettings?.ClosedCaptionsEnabled != null)
                    EffectiveAppSettings.ClosedCaptionsEnabled.EffectiveValue = value;
            }
        }

        private bool ClosedCaptionsTranslationEnabled
        {
            get => EffectiveAppSettings?.ClosedCaptionsTranslationEnabled?.EffectiveValue ?? viewModel.OrganizationSettings.ClosedCaptionsTranslationEnabled?.EffectiveValue ?? default;
            set
            {
                if (EffectiveAppSettings?.ClosedCaptionsTranslationEnabled != null)
                    EffectiveAppSettings.ClosedCaptionsTranslationEnabled.EffectiveValue = value;
            }
        }

        private bool CustomClosedCaptionsEnabled
        {
            get => EffectiveAppSettings?.CustomClosedCaptionsEnabled?.EffectiveValue ?? viewModel.OrganizationSettings.CustomClosedCaptionsEnabled?.EffectiveValue ?? default;
            set
            {
                if (EffectiveAppSettings?.CustomClosedCaptionsEnabled != null)
                    EffectiveAppSettings.CustomClosedCaptionsEnabled.EffectiveValue = value;
            }
        }

        private string ClosedCaptionsSpokenLanguage
        {
            // Falls back to "en-us" when neither source has a value, so the language picker always
            // receives a non-null selection.
            get => EffectiveAppSettings?.ClosedCaptionsSpokenLanguage?.EffectiveValue ?? viewModel.OrganizationSettings.ClosedCaptionsSpokenLanguage?.EffectiveValue ?? "en-us";
            set
            {
                if (EffectiveAppSettings?.ClosedCaptionsSpokenLanguage != null)
                    EffectiveAppSettings.ClosedCaptionsSpokenLanguage.EffectiveValue = value;
            }
        }

        private bool CallRecordingEnabled
        {
            get => EffectiveAppSettings?.CallRecordingEnabled?.EffectiveValue ?? viewModel.OrganizationSettings.CallRecordingEnabled?.EffectiveValue ?? default;
            set
            {
                if (EffectiveAppSettings?.CallRecordingEnabled != null)
                    EffectiveAppSettings.CallRecordingEnabled.EffectiveValue = value;
            }
        }

        private bool TranscriptionEnabled
        {
            get => EffectiveAppSettings?.TranscriptionEnabled?.EffectiveValue ?? viewModel.OrganizationSettings.TranscriptionEnabled?.EffectiveValue ?? default;
            set
            {
                if (EffectiveAppSettings?.TranscriptionEnabled != null)
                    EffectiveAppSettings.TranscriptionEnabled.EffectiveValue = value;
            }
        }

        private bool SummarizationEnabled
        {
            get => EffectiveAppSettings?.SummarizationEnabled?.EffectiveValue ?? viewModel.OrganizationSettings.SummarizationEnabled?.EffectiveValue ?? default;
            set
            {
                if (EffectiveAppSettings?.SummarizationEnabled != null)
                    EffectiveAppSettings.SummarizationEnabled.EffectiveValue = value;
            }
        }

        private string SelectedMediaProfileName
        {
            // "Auto" is the profile name used when neither the effective entry nor the
            // organization settings supply one.
            get => EffectiveAppSettings?.SelectedMediaProfileName?.EffectiveValue ?? viewModel.OrganizationSettings.SelectedMediaProfileName?.EffectiveValue ?? "Auto"; 
            set
            {
                if (EffectiveAppSettings?.SelectedMediaProfileName != null)
                    EffectiveAppSettings.SelectedMediaProfileName.EffectiveValue = value;
            }
        }

        private string CustomMediaProfilesSettingsJson
        {
            // Falls back to an empty string rather than null, so CustomMediaProfiles always
            // receives a string.
            get => EffectiveAppSettings?.CustomMediaProfilesSettingsJson?.EffectiveValue ?? viewModel.OrganizationSettings.CustomMediaProfilesSettingsJson?.EffectiveValue ?? string.Empty;
            set
            {
                if (EffectiveAppSettings?.CustomMediaProfilesSettingsJson != null)
                    EffectiveAppSettings.CustomMediaProfilesSettingsJson.EffectiveValue = value;
            }
        }

        private bool RemoteParticipantMicrophoneControlEnabled
        {
            get => EffectiveAppSettings?.RemoteParticipantMicrophoneControlEnabled?.EffectiveValue ?? viewModel.OrganizationSettings.RemoteParticipantMicrophoneControlEnabled?.EffectiveValue ?? default;         
            set
            {
                if (EffectiveAppSettings?.RemoteParticipantMicrophoneControlEnabled != null)
                    EffectiveAppSettings.RemoteParticipantMicrophoneControlEnabled.EffectiveValue = value;
            }
        }

        private bool RemoteParticipantCameraControlEnabled
        {
            get => EffectiveAppSettings?.RemoteParticipantCameraControlEnabled?.EffectiveValue ?? viewModel.OrganizationSettings.RemoteParticipantCameraControlEnabled?.EffectiveValue ?? default;
            set
            {
                if (EffectiveAppSettings?.RemoteParticipantCameraControlEnabled != null)
                    EffectiveAppSettings.RemoteParticipantCameraControlEnabled.EffectiveValue = value;
            }
        }

        private bool RemoteParticipantRecordingControlEnabled
        {
            get => EffectiveAppSettings?.RemoteParticipantRecordingControlEnabled?.EffectiveValue ?? viewModel.OrganizationSettings.RemoteParticipantRecordingControlEnabled?.EffectiveValue ?? default;
            set
            {
                if (EffectiveAppSettings?.RemoteParticipantRecordingControlEnabled != null)
                    EffectiveAppSettings.RemoteParticipantRecordingControlEnabled.EffectiveValue = value;
            }
        }

        private bool RemoteParticipantFlashlightControlEnabled
        {
            get => EffectiveAppSettings?.RemoteParticipantFlashlightControlEnabled?.EffectiveValue ?? viewModel.OrganizationSettings.RemoteParticipantFlashlightControlEnabled?.EffectiveValue ?? default;
            set
            {
                if (EffectiveAppSettings?.RemoteParticipantFlashlightControlEnabled != null)
                    EffectiveAppSettings.RemoteParticipantFlashlightControlEnabled.EffectiveValue = value;
            }
        }

        /// <summary>
        /// Category stamped on every row by AddBooleanSetting and AddSettingItem; nothing in this
        /// class reassigns it.
        /// </summary>
        private SettingsCategoriesDM _category = SettingsCategoriesDM.Calls;

        /// <summary>
        /// Injected before OnInitialized runs; the property getters dereference its
        /// OrganizationSettings without a null check, so it must be resolvable before the first
        /// render.
        /// </summary>
        [Inject] private IBaseAppConfigurationViewModel viewModel { get; set; } = default!;
        /// <summary>
        /// Registers tracking under the form's names and binds the base form to the view model;
        /// Blazor runs this once, before the first BuildRenderTree.
        /// </summary>
        protected override void OnInitialized()
        {
            InitializeTracking("forms", "callsSettings");
            SetBindingContext(viewModel);
        }

        /// <summary>
        /// Declared with new, so it runs when called through this class type or through the
        /// IDisposable this class re-declares; a call through a SettingsForm reference reaches the
        /// base method directly.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Builds the outer MudForm holding a padded MudPaper whose content is BuildSettings; the
        /// reference capture stores the rendered MudForm in the base's FormRef after render.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudForm>(0);
            // Sequence numbers inside a RenderFragment lambda restart at 0 because each fragment
            // gets its own builder scope, while the outer builder continues at 2 after it.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(formBuilder =>
            {
                formBuilder.OpenComponent<MudPaper>(0);
                formBuilder.AddComponentParameter(1, "Class", "pa-4");
                formBuilder.AddAttribute(2, "ChildContent", (RenderFragment)BuildSettings);
                formBuilder.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(2, form => FormRef = (MudForm)form);
            builder.CloseComponent();
        }

        /// <summary>
        /// Lays out rows top to bottom; sequence numbers are literal and rise through the method so
        /// Blazor's diff can match rows across renders, and each helper call takes one number
        /// because the helper opens a region.
        /// </summary>
        private void BuildSettings(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SettingsTitle>(0);
            builder.AddComponentParameter(1, "Title", Strings.Calls);
            builder.AddComponentParameter(2, "Icon", CallsIcon);
            builder.CloseComponent();

            // Each call passes the raw entry (possibly null), the configuration key, the label, an
            // optional tooltip, the resolved value and a setter lambda that goes back through the
            // property.
            AddBooleanSetting(builder, 3, EffectiveAppSettings?.TeamsAdHocCallingEnabled, "CallServiceSettings:TeamsAdHocCallingEnabled",
                Strings.TeamsAdHocCalling, null, TeamsAdHocCallingEnabled, value => TeamsAdHocCallingEnabled = value);
            AddBooleanSetting(builder, 4, EffectiveAppSettings?.EndOfCallNotesEnabled, "CallServiceSettings:EndOfCallNotesEnabled",
                Strings.EndOfCallNotes, null, EndOfCallNotesEnabled, value => EndOfCallNotesEnabled = value);
            AddBooleanSetting(builder, 5, EffectiveAppSettings?.VideoClipsEnabled, "CallServiceSettings:VideoClipsEnabled",
                Strings.VideoClips, Strings.AppConfigurationVideoClipsSettingTooltip, VideoClipsEnabled, value => VideoClipsEnabled = value);
            AddBooleanSetting(builder, 6, EffectiveAppSettings?.FlashlightEnabled, "CallServiceSettings:FlashlightEnabled",
                Strings.Flashlight, null, FlashlightEnabled, value => FlashlightEnabled = value);

            // The Authorized fragment ignores the authentication state and renders the captions
            // block only when the ClosedCaptions policy succeeds; no NotAuthorized content is set,
            // so otherwise nothing is output here.
            builder.OpenComponent<AuthorizeView>(7);
            builder.AddComponentParameter(8, "Policy", "ClosedCaptions");
            builder.AddAttribute(9, "Authorized", (RenderFragment<AuthenticationState>)(context => BuildClosedCaptionsSettings));
            builder.CloseComponent();

            builder.OpenComponent<AuthorizeView>(10);
            builder.AddComponentParameter(11, "Policy", "CallRecording");
            builder.AddAttribute(12, "Authorized", (RenderFragment<AuthenticationState>)(context => BuildCallRecordingSettings));
            builder.CloseComponent();

            // Recording and transcription follow the same pattern, but their builder methods can
            // still render nothing when the matching entries are missing.
            builder.OpenComponent<AuthorizeView>(13);
            builder.AddComponentParameter(14, "Policy", "CallTranscription");
            builder.AddAttribute(15, "Authorized", (RenderFragment<AuthenticationState>)(context => BuildTranscriptionSettings));
            builder.CloseComponent();

            // Both video-quality rows wrap a content fragment in AddSettingItem; the two fragments
            // read and write the same SelectedMediaProfileName.
            AddSectionHeader(builder, 16, Strings.VideoQuality, "mt-6 mb-3", Typo.subtitle1);
            AddSettingItem(builder, 17, EffectiveAppSettings?.SelectedMediaProfileName, "CallServiceSettings:SelectedMediaProfileName", BuildMediaProfileSelect);
            AddSettingItem(builder, 18, EffectiveAppSettings?.CustomMediaProfilesSettingsJson, "CallServiceSettings:CustomMediaProfiles", BuildCustomMediaProfiles);

            AddSectionHeader(builder, 19, "Remote Participant Control", "mt-6 mb-3", Typo.subtitle1);

            // Each remote-control subsection pairs a subtitle2 header with one toggle whose label
            // is the longer description string.
            AddSectionHeader(builder, 20, Strings.Microphone, "mt-3 mb-1", Typo.subtitle2);
            AddBooleanSetting(builder, 21, EffectiveAppSettings?.RemoteParticipantMicrophoneControlEnabled, "CallServiceSettings:RemoteParticipantMicrophoneControlEnabled",
                Strings.RemoteMicrophoneControlSettingDescription, null, RemoteParticipantMicrophoneControlEnabled, value => RemoteParticipantMicrophoneControlEnabled = value);

            AddSectionHeader(builder, 22, Strings.Camera, "mt-3 mb-1", Typo.subtitle2);
            AddBooleanSetting(builder, 23, EffectiveAppSettings?.RemoteParticipantCameraControlEnabled, "CallServiceSettings:RemoteParticipantCameraControlEnabled",
                Strings.RemoteCameraControlSettingDescription, null, RemoteParticipantCameraControlEnabled, value => RemoteParticipantCameraControlEnabled = value);

            AddSectionHeader(builder, 24, Strings.Recording, "mt-3 mb-1", Typo.subtitle2);
            AddBooleanSetting(builder, 25, EffectiveAppSettings?.RemoteParticipantRecordingControlEnabled, "CallServiceSettings:RemoteParticipantRecordingControlEnabled",
                Strings.RemoteRecordingControlSettingDescription, null, RemoteParticipantRecordingControlEnabled, value => RemoteParticipantRecordingControlEnabled = value);

            AddSectionHeader(builder, 26, Strings.Flashlight, "mt-3 mb-1", Typo.subtitle2);
            AddBooleanSetting(builder, 27, EffectiveAppSettings?.RemoteParticipantFlashlightControlEnabled, "CallServiceSettings:RemoteParticipantFlashlightControlEnabled",
                Strings.RemoteFlashlightControlSettingDescription, null, RemoteParticipantFlashlightControlEnabled, value => RemoteParticipantFlashlightControlEnabled = value);
        }

        /// <summary>
        /// Rendered only inside the ClosedCaptions AuthorizeView; numbering starts at 0 again
        /// because it runs as a separate fragment.
        /// </summary>
        private void BuildClosedCaptionsSettings(RenderTreeBuilder builder)
        {
            AddSectionHeader(builder, 0, Strings.ClosedCaptions, "mt-6 mb-3", Typo.subtitle1);
            AddBooleanSetting(builder, 1, EffectiveAppSettings?.ClosedCaptionsEnabled, "CallServiceSettings:ClosedCaptionsEnabled",
                Strings.Captions, null, ClosedCaptionsEnabled, value => ClosedCaptionsEnabled = value);
            AddBooleanSetting(builder, 2, EffectiveAppSettings?.ClosedCaptionsTranslationEnabled, "CallServiceSettings:ClosedCaptionsTranslationEnabled",
                Strings.Translation, Strings.AppConfigurationTranslationSettingTooltip, ClosedCaptionsTranslationEnabled, value => ClosedCaptionsTranslationEnabled = value);

            // Nested policy check: the per-user spoken language toggle needs both ClosedCaptions
            // and CustomClosedCaptions to succeed; the lambda's state parameter is unused and
            // customBuilder is the inner fragment's builder.
            builder.OpenComponent<AuthorizeView>(3);
            builder.AddComponentParameter(4, "Policy", "CustomClosedCaptions");
            builder.AddAttribute(5, "Authorized", (RenderFragment<AuthenticationState>)(customClosedCaptionFeatureFlag => customBuilder =>
                AddBooleanSetting(customBuilder, 0, EffectiveAppSettings?.CustomClosedCaptionsEnabled, "CallServiceSettings:CustomClosedCaptionsEnabled",
                    Strings.PerUserSpokenLanguage, Strings.AppConfigurationPerUserSpokenLanguageSettingTooltip, CustomClosedCaptionsEnabled, value => CustomClosedCaptionsEnabled = value)));
            builder.CloseComponent();

            // The spoken-language row renders whatever the nested CustomClosedCaptions policy
            // decides.
            AddSettingItem(builder, 6, EffectiveAppSettings?.ClosedCaptionsSpokenLanguage, "CallServiceSettings:ClosedCaptionsSpokenLanguage", BuildSpokenLanguageSelect);
        }

        /// <summary>
        /// Puts the language picker and a help icon in one row; the picker is disabled when there
        /// is no effective entry, matching the setter that would drop any change in that case.
        /// </summary>
        private void BuildSpokenLanguageSelect(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "Class", "mt-2");
            builder.AddComponentParameter(2, "Row", true);
            builder.AddComponentParameter(3, "AlignItems", (AlignItems?)AlignItems.Center);
            builder.AddComponentParameter(4, "Spacing", 1);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(stackBuilder =>
            {
                stackBuilder.OpenComponent<SpokenLanguageSelect>(0);
                stackBuilder.AddComponentParameter(1, "Disabled", EffectiveAppSettings?.ClosedCaptionsSpokenLanguage == null);
                stackBuilder.AddComponentParameter(2, "SelectedSpokenLanguage", ClosedCaptionsSpokenLanguage);
                // The callback is created with this component as receiver, so it is dispatched
                // through this component and the new value is read back through the getter on the
                // next render.
                stackBuilder.AddComponentParameter(3, "SelectedSpokenLanguageChanged", EventCallback.Factory.Create<string>(this, value => ClosedCaptionsSpokenLanguage = value));
                stackBuilder.CloseComponent();

                stackBuilder.OpenComponent<MudTooltip>(4);
                stackBuilder.AddComponentParameter(5, "Placement", Placement.Top);
                stackBuilder.AddComponentParameter(6, "Style", "max-width: 200px");
                stackBuilder.AddComponentParameter(7, "ShowOnClick", true);
                // The tooltip's trigger is an icon button; its content is the resource string
                // rendered as body2 text below.
                stackBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(tooltipBuilder =>
                {
                    tooltipBuilder.OpenComponent<MudIconButton>(0);
                    tooltipBuilder.AddComponentParameter(1, "Icon", HelpIcon);
                    tooltipBuilder.AddComponentParameter(2, "Size", Size.Large);
                    tooltipBuilder.AddComponentParameter(3, "Color", Color.Info);
                    tooltipBuilder.CloseComponent();
                }));
                stackBuilder.AddAttribute(9, "TooltipContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.OpenComponent<MudText>(0);
                    contentBuilder.AddComponentParameter(1, "Style", "word-break: break-word");
                    contentBuilder.AddComponentParameter(2, "Typo", Typo.body2);
                    contentBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, Strings.AppConfigurationSystemCallLanguageSettingTooltip)));
                    contentBuilder.CloseComponent();
                }));
                stackBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Unlike the boolean rows in BuildSettings, this section emits no header and no toggle
        /// when the entry is null, even when the CallRecording policy succeeds.
        /// </summary>
        private void BuildCallRecordingSettings(RenderTreeBuilder builder)
        {
            if (EffectiveAppSettings?.CallRecordingEnabled != null)
            {
                AddSectionHeader(builder, 0, Strings.CallRecording, "mt-6 mb-3", Typo.subtitle1);
                AddBooleanSetting(builder, 1, EffectiveAppSettings?.CallRecordingEnabled, "CallServiceSettings:CallRecordingEnabled",
                    Strings.Recording, Strings.AppConfigurationCallRecordingSettingTooltip, CallRecordingEnabled, value => CallRecordingEnabled = value);
            }
        }

        private void BuildTranscriptionSettings(RenderTreeBuilder builder)
        {
            // The section appears if either entry exists; a missing one is still passed to
            // AddBooleanSetting as null. Example: transcription present and summarization null
            // gives the header plus both toggles, the summarization toggle showing the
            // organization value or false with a null entry.
            if (EffectiveAppSettings?.TranscriptionEnabled != null || EffectiveAppSettings?.SummarizationEnabled != null)
            {
                AddSectionHeader(builder, 0, Strings.CallTranscription, "mt-6 mb-3", Typo.subtitle1);
                AddBooleanSetting(builder, 1, EffectiveAppSettings?.TranscriptionEnabled, "CallServiceSettings:TranscriptionEnabled",
                    Strings.Transcription, null, TranscriptionEnabled, value => TranscriptionEnabled = value);
                AddBooleanSetting(builder, 2, EffectiveAppSettings?.SummarizationEnabled, "CallServiceSettings:SummarizationEnabled",
                    Strings.Summarization, null, SummarizationEnabled, value => SummarizationEnabled = value);
            }
        }

        /// <summary>
        /// Disabled when the effective entry is null; changes go back through
        /// SelectedMediaProfileName and are dropped if that entry is missing.
        /// </summary>
        private void BuildMediaProfileSelect(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "Class", "mt-2");
            builder.AddComponentParameter(2, "Row", true);
            builder.AddComponentParameter(3, "AlignItems", (AlignItems?)AlignItems.Center);
            builder.AddComponentParameter(4, "Spacing", 1);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(stackBuilder =>
            {
                stackBuilder.OpenComponent<MediaProfileSelect>(0);
                stackBuilder.AddComponentParameter(1, "Disabled", EffectiveAppSettings?.SelectedMediaProfileName == null);
                stackBuilder.AddComponentParameter(2, "SelectedMediaProfileName", SelectedMediaProfileName);
                stackBuilder.AddComponentParameter(3, "SelectedMediaProfileNameChanged", EventCallback.Factory.Create<string>(this, value => SelectedMediaProfileName = value));
                stackBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Receives both the profile JSON and the selected profile name with change callbacks, so
        /// an edit here can also change the selection the media profile picker shows. Only a
        /// missing JSON entry disables it; a missing name entry still lets name changes be sent,
        /// and the setter then drops them.
        /// </summary>
        private void BuildCustomMediaProfiles(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CustomMediaProfiles>(0);
            builder.AddComponentParameter(1, "Disabled", EffectiveAppSettings?.CustomMediaProfilesSettingsJson == null);
            builder.AddComponentParameter(2, "CustomMediaProfilesSettingsJson", CustomMediaProfilesSettingsJson);
            builder.AddComponentParameter(3, "CustomMediaProfilesSettingsJsonChanged", EventCallback.Factory.Create<string>(this, value => CustomMediaProfilesSettingsJson = value));
            builder.AddComponentParameter(4, "SelectedMediaProfileName", SelectedMediaProfileName);
            builder.AddComponentParameter(5, "SelectedMediaProfileNameChanged", EventCallback.Factory.Create<string>(this, value => SelectedMediaProfileName = value));
            builder.CloseComponent();
        }

        /// <summary>
        /// Static because it uses no instance state; the region lets the caller spend one sequence
        /// number while the header's own frames number from 0.
        /// </summary>
        private static void AddSectionHeader(RenderTreeBuilder builder, int sequence, string text, string cssClass, Typo typo)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Class", cssClass);
            builder.AddComponentParameter(2, "Typo", typo);
            builder.AddComponentParameter(3, "Style", "font-weight:bold;");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Every boolean row goes through here so the category, group flag and callback wiring stay
        /// identical; the region keeps frame numbers 0 to 8 separate from the caller's sequence.
        /// </summary>
        private void AddBooleanSetting(RenderTreeBuilder builder, int sequence, EffectiveAppSettingDM<bool>? setting, string key,
            string label, string? tooltip, bool value, Action<bool> setValue)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<BooleanSetting>(0);
            builder.AddComponentParameter(1, "EffectiveAppSetting", setting);
            builder.AddComponentParameter(2, "Key", key);
            builder.AddComponentParameter(3, "Category", _category);
            builder.AddComponentParameter(4, "Label", label);
            // Tooltip is set only when supplied; skipping sequence 5 is allowed because Blazor
            // only needs the numbers to stay in source order.
            if (tooltip != null)
                builder.AddComponentParameter(5, "Tooltip", tooltip);
            builder.AddComponentParameter(6, "ForGroupSettings", ForGroupSettings);
            builder.AddComponentParameter(7, "Checked", value);
            // The caller's setter lambda becomes the CheckedChanged callback, dispatched through
            // this component.
            builder.AddComponentParameter(8, "CheckedChanged", EventCallback.Factory.Create<bool>(this, setValue));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Wraps string-valued rows in the generic setting item with the same key, category and
        /// group flag handling as boolean rows; content is the caller's fragment, such as the
        /// select builders above.
        /// </summary>
        private void AddSettingItem(RenderTreeBuilder builder, int sequence, EffectiveAppSettingDM<string>? setting, string key, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            // The generic argument is string because every AddSettingItem caller passes a
            // string-valued entry.
            builder.OpenComponent<AppConfigurationSettingItem.AppConfigurationSettingItem<string>>(0);
            builder.AddComponentParameter(1, "EffectiveAppSetting", setting);
            builder.AddComponentParameter(2, "Key", key);
            builder.AddComponentParameter(3, "Category", _category);
            builder.AddComponentParameter(4, "ForGroupSettings", ForGroupSettings);
            builder.AddComponentParameter(5, "Class", "mt-2");
            builder.AddComponentParameter(6, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
