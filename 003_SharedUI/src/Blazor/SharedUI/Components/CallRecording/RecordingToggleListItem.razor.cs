/*
 * Renders a list item that starts, resumes or pauses the call's ACS recording, depending on two
 * view model flags. Not active means Start. Active but not started means Resume. Active and
 * started shows the Stop label and runs the pause command. ButtonText, ButtonDisabled and
 * ToggleRecordingAsync test the flags in the same order, so the label, the enabled state and the
 * action stay in step. The item appears only when IsCallRecordingEnabled is true. When recording
 * is not supported, the item is disabled and a help icon explains why in a tooltip.
 */
using MudBlazor;
using Selrodex.UnifiedClient.ViewModels.Models;
using Strings = Selrodex.UnifiedClient.Resources.Strings;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Selrodex.UnifiedClient.SharedUI.Components.CallRecording
{
    public class RecordingToggleListItem : NowComponent, IDisposable
    {
        /// <summary>
        /// Trace: active false gives Start; active true and started false gives Resume; both true
        /// gives Stop.
        /// </summary>
        private string ButtonText
        {
            get
            {
                if (!callRecordingViewModel.IsAcsRecordingActive)
                {
                    return Strings.StartRecording;
                }

                if (!callRecordingViewModel.IsAcsRecordingStarted)
                {
                    return Strings.ResumeRecording;
                }

                return Strings.StopRecording;
            }
        }
        /// <summary>
        /// Each branch asks the matching command's CanExecute, so a command that refuses to run
        /// disables the item even when the label suggests it could act.
        /// </summary>
        private bool ButtonDisabled
        {
            get
            {
                if (callRecordingViewModel.IsCallRecordingSupported)
                {
                    if (!callRecordingViewModel.IsAcsRecordingActive)
                    {
                        return !CanStartRecording();
                    }

                    if (!callRecordingViewModel.IsAcsRecordingStarted)
                    {
                        return !CanResumeRecording();
                    }

                    return !CanPauseRecording();
                }

                // Recording is not supported, so the item is disabled no matter what state the
                // commands are in.
                return true;
            }
        }

        [Inject]
        private Selrodex.UnifiedClient.ViewModels.Call.ICallRecordingViewModel callRecordingViewModel { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // With this flag off, nothing renders, including the unsupported tooltip.
            if (callRecordingViewModel.IsCallRecordingEnabled)
            {
                builder.OpenComponent<MudStack>(0);
                builder.AddComponentParameter(1, "Row", true);
                builder.AddComponentParameter(2, "AlignItems", AlignItems.Center);
                builder.AddComponentParameter(3, "Spacing", 1);
                builder.AddAttribute(4, "ChildContent", (RenderFragment)(stackBuilder =>
                {
                    // The string type argument only satisfies MudListItem's generic value type; no
                    // value is set.
                    stackBuilder.OpenComponent<MudListItem<string>>(5);
                    stackBuilder.AddComponentParameter(6, "id", BuildId("recordingToggleBtn"));
                    stackBuilder.AddComponentParameter(7, "Text", ButtonText);
                    stackBuilder.AddComponentParameter(8, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 7c-2.76 0-5 2.24-5 5s2.24 5 5 5 5-2.24 5-5-2.24-5-5-5zm0-5C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.42 0-8-3.58-8-8s3.58-8 8-8 8 3.58 8 8-3.58 8-8 8z\"/>");
                    stackBuilder.AddComponentParameter(9, "IconColor", Color.Error);
                    // The click goes through ToggleRecordingAsync, which uses the same flag order
                    // as ButtonText.
                    stackBuilder.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleRecordingAsync));
                    // Read on every render, so CanExecute is checked again each time the component
                    // renders.
                    stackBuilder.AddComponentParameter(11, "Disabled", ButtonDisabled);
                    stackBuilder.CloseComponent();

                    // Shown only in the unsupported case, which is the same case in which
                    // ButtonDisabled returns true without checking any command.
                    if (!callRecordingViewModel.IsCallRecordingSupported)
                    {
                        stackBuilder.OpenComponent<MudTooltip>(12);
                        stackBuilder.AddComponentParameter(13, "Placement", Placement.Bottom);
                        stackBuilder.AddComponentParameter(14, "Style", "max-width: 250px");
                        // ShowOnClick lets the tooltip open on a click as well as on hover.
                        stackBuilder.AddComponentParameter(15, "ShowOnClick", true);
                        stackBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(tooltipBuilder =>
                        {
                            tooltipBuilder.OpenComponent<MudIconButton>(17);
                            tooltipBuilder.AddComponentParameter(18, "Icon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M11 18h2v-2h-2v2zm1-16C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.41 0-8-3.59-8-8s3.59-8 8-8 8 3.59 8 8-3.59 8-8 8zm0-14c-2.21 0-4 1.79-4 4h2c0-1.1.9-2 2-2s2 .9 2 2c0 2-3 1.75-3 5h2c0-2.25 3-2.5 3-5 0-2.21-1.79-4-4-4z\"/>");
                            tooltipBuilder.AddComponentParameter(19, "Size", Size.Small);
                            tooltipBuilder.AddComponentParameter(20, "Color", Color.Info);
                            tooltipBuilder.AddComponentParameter(21, "Class", "pr-3");
                            tooltipBuilder.CloseComponent();
                        }));
                        stackBuilder.AddAttribute(22, "TooltipContent", (RenderFragment)(tooltipBuilder =>
                        {
                            tooltipBuilder.OpenComponent<MudText>(23);
                            tooltipBuilder.AddComponentParameter(24, "Style", "word-break: break-word");
                            tooltipBuilder.AddComponentParameter(25, "Typo", Typo.body2);
                            tooltipBuilder.AddAttribute(26, "ChildContent", (RenderFragment)(textBuilder =>
                            {
                                // The text is worked out at render time from the meeting and call
                                // type flags.
                                textBuilder.AddContent(27, GetTooltipText());
                            }));
                            tooltipBuilder.CloseComponent();
                        }));
                        stackBuilder.CloseComponent();
                    }
                }));
                builder.CloseComponent();
            }
        }

        protected override void OnInitialized()
        {
            InitializeTracking("callRecording", "toggleListItem");
            SetBindingContext(callRecordingViewModel);
        }

        public new void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Test ACS active first and then started, the same order as ButtonText, so the pause
        /// branch runs exactly when the label reads Stop.
        /// </summary>
        private async Task ToggleRecordingAsync()
        {
            if (callRecordingViewModel.IsAcsRecordingActive)
            {
                if ((callRecordingViewModel.IsAcsRecordingStarted))
                {
                    await PauseRecordingAsync();
                }
                else
                {
                    await ResumeRecordingAsync();
                }
            }
            else
            {
                await StartRecordingAsync();
            }
        }

        /// <summary>
        /// Each helper runs its view model command with a null parameter, matching the null passed
        /// to CanExecute below.
        /// </summary>
        private async Task PauseRecordingAsync()
        {
            await callRecordingViewModel.PauseRecordingCommand.ExecuteAsync(null);
        }

        private async Task ResumeRecordingAsync()
        {
            await callRecordingViewModel.ResumeRecordingCommand.ExecuteAsync(null);
        }

        private async Task StartRecordingAsync()
        {
            await callRecordingViewModel.StartRecordingCommand.ExecuteAsync(null);
        }

        private async Task StopRecordingAsync()
        {
            await callRecordingViewModel.StopRecordingCommand.ExecuteAsync(null);
        }

        /// <summary>
        /// A Teams meeting takes precedence over a private call; if neither flag is set, the
        /// generic not-supported text is returned.
        /// </summary>
        private string GetTooltipText()
        {
            if (callRecordingViewModel.IsTeamsMeeting)
            {
                return Strings.CallRecordingNotSupportedInTeamsMeeting;
            }
            else if (callRecordingViewModel.IsPrivateCall)
            {
                return Strings.CallRecordingNotSupportedInPrivateCall;
            }

            return Strings.CallRecordingNotSupported;
        }

        /// <summary>
        /// Each one-liner asks its command's CanExecute with the same null parameter that its
        /// execute helper passes.
        /// </summary>
        private bool CanPauseRecording() { return callRecordingViewModel.PauseRecordingCommand.CanExecute(null); }
        private bool CanResumeRecording() { return callRecordingViewModel.ResumeRecordingCommand.CanExecute(null); }
        private bool CanStartRecording() { return callRecordingViewModel.StartRecordingCommand.CanExecute(null); }
        private bool CanStopRecording() { return callRecordingViewModel.StopRecordingCommand.CanExecute(null); }
    }
}
