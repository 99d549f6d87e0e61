/*
 * Shows a recording status icon with a tooltip while either a call recording is started or at
 * least one local recording is active, and renders nothing otherwise. The tooltip adds one text
 * line for each condition that holds, so it can show one or two lines. Hovering over the icon
 * calls Suspend on the injected activity monitor, and moving the pointer off calls Resume. All
 * state is read from the view model at render time, so the output follows the view model's values
 * on each render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Strings = Selrodex.UnifiedClient.Resources.Strings;

namespace Selrodex.UnifiedClient.SharedUI.Components.CallRecording
{
    public class CallRecordingStatusIcon : NowComponent, IDisposable
    {
        [Inject]
        private IActivityMonitor activityMonitor { get; set; } = default!;

        [Inject]
        private Selrodex.UnifiedClient.ViewModels.Call.ICallRecordingViewModel callRecordingViewModel { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Trace: with IsRecordingStarted false and TotalActiveLocalRecordings 2, the icon is
            // shown and the tooltip holds only the video clip line; with the flag true and the
            // count 0, it holds only the started line.
            if (callRecordingViewModel.IsRecordingStarted || callRecordingViewModel.TotalActiveLocalRecordings > 0)
            {
                builder.OpenComponent<MudTooltip>(0);
                builder.AddComponentParameter(1, "Arrow", true);
                builder.AddAttribute(2, "ChildContent", (RenderFragment)(iconBuilder =>
                {
                    iconBuilder.OpenComponent<MudIcon>(3);
                    iconBuilder.AddComponentParameter(4, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 7c-2.76 0-5 2.24-5 5s2.24 5 5 5 5-2.24 5-5-2.24-5-5-5zm0-5C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.42 0-8-3.58-8-8s3.58-8 8-8 8 3.58 8 8-3.58 8-8 8z\"/>");
                    iconBuilder.AddComponentParameter(5, "Size", Size.Medium);
                    iconBuilder.AddComponentParameter(6, "Color", Color.Error);
                    // The handlers are passed as Action parameters on MudIcon. Suspend and Resume
                    // are meant to run as a pair for each hover in and out.
                    iconBuilder.AddComponentParameter(7, "onmouseover", new Action(() => activityMonitor.Suspend()));
                    iconBuilder.AddComponentParameter(8, "onmouseout", new Action(() => activityMonitor.Resume()));
                    iconBuilder.CloseComponent();
                }));
                builder.AddAttribute(9, "TooltipContent", (RenderFragment)(tooltipBuilder =>
                {
                    tooltipBuilder.OpenComponent<MudStack>(10);
                    tooltipBuilder.AddComponentParameter(11, "Spacing", 1);
                    tooltipBuilder.AddComponentParameter(12, "AlignItems", AlignItems.Start);
                    tooltipBuilder.AddAttribute(13, "ChildContent", (RenderFragment)(stackBuilder =>
                    {
                        // These checks repeat the outer condition one at a time, so each line
                        // appears only when its own condition is true.
                        if (callRecordingViewModel.IsRecordingStarted)
                        {
                            stackBuilder.OpenComponent<MudText>(14);
                            stackBuilder.AddComponentParameter(15, "Typo", Typo.body2);
                            stackBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(textBuilder =>
                            {
                                textBuilder.AddContent(17, Strings.CallRecordingStartedNotification);
                            }));
                            stackBuilder.CloseComponent();
                        }

                        // The count is compared with > 0, so a zero or negative count hides this
                        // line.
                        if (callRecordingViewModel.TotalActiveLocalRecordings > 0)
                        {
                            stackBuilder.OpenComponent<MudText>(18);
                            stackBuilder.AddComponentParameter(19, "Typo", Typo.body2);
                            stackBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(textBuilder =>
                            {
                                textBuilder.AddContent(21, Strings.VideoClipStarted);
                            }));
                            stackBuilder.CloseComponent();
                        }
                    }));
                    tooltipBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        protected override void OnInitialized()
        {
            InitializeTracking("callRecording", "statusIcon");
            SetBindingContext(callRecordingViewModel);
        }

        public new void Dispose()
        {
            base.Dispose();
        }
    }
}
