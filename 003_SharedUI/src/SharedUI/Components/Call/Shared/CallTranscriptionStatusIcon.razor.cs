/*
 * Shows an icon with a tooltip while the transcription view model reports IsCallTranscriptionOn,
 * and renders nothing otherwise. Hovering over the icon suspends the injected activity monitor,
 * and moving the pointer off resumes it, so the two handlers work as a pair. The InAppBar
 * parameter changes only the icon colour.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.SharedUI.Components;
using MudBlazor;
namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Shared
{
    public class CallTranscriptionStatusIcon : NowComponent, IDisposable
    {
        [Inject] private IActivityMonitor activityMonitor { get; set; }
        [Inject] private ICallTranscriptionViewModel _callTranscriptionViewModel { get; set; }

        /// <summary>
        /// True gives the icon Color.Surface for use on the app bar. False, the default, gives
        /// Color.Dark.
        /// </summary>
        [Parameter] public bool InAppBar { get; set; } = false;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // This is checked on every render. When it is false, the whole tooltip and icon tree
            // is skipped.
            if (_callTranscriptionViewModel.IsCallTranscriptionOn)
            {
                __builder.OpenComponent<MudTooltip>(0);
                __builder.AddComponentParameter(1, "Arrow", value: true);
                __builder.AddAttribute(2, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder2) =>
                {
                    __builder2.OpenComponent<MudIcon>(3);
                    // This is the same icon markup that the transcription snackbar sets in its
                    // toast config.
                    __builder2.AddComponentParameter(4, "Icon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M3 18h12v-2H3v2zM3 6v2h18V6H3zm0 7h18v-2H3v2z\"/>");
                    __builder2.AddComponentParameter(5, "Size", Size.Medium);
                    __builder2.AddComponentParameter(6, "Color", InAppBar ? Color.Surface : Color.Dark);
                    // Suspend here is balanced only by the onmouseout handler below, which calls
                    // Resume.
                    __builder2.AddComponentParameter(7, "onmouseover", (Action)(() =>
                    {
                        activityMonitor.Suspend();
                    }));
                    __builder2.AddComponentParameter(8, "onmouseout", (Action)(() =>
                    {
                        activityMonitor.Resume();
                    }));
                    __builder2.CloseComponent();
                }));
                // The tooltip always shows the started text, which fits because the icon is drawn
                // only while transcription is on.
                __builder.AddAttribute(9, "TooltipContent", (RenderFragment)((RenderTreeBuilder __builder2) =>
                {
                    __builder2.OpenComponent<MudStack>(10);
                    __builder2.AddComponentParameter(11, "Spacing", value: 1);
                    __builder2.AddComponentParameter(12, "AlignItems", (AlignItems?)AlignItems.Start);
                    __builder2.AddAttribute(13, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder3) =>
                    {
                        __builder3.OpenComponent<MudText>(14);
                        __builder3.AddComponentParameter(15, "Typo", Typo.body2);
                        __builder3.AddAttribute(16, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) =>
                        {
                            __builder4.AddContent(17, Strings.CallTranscriptionStartedNotification);
                        }));
                        __builder3.CloseComponent();
                    }));
                    __builder2.CloseComponent();
                }));
                __builder.CloseComponent();
            }
        }

        protected override void OnInitialized()
        {
            InitializeTracking("call", "shared", "callTranscriptionStatusIcon");
            SetBindingContext(_callTranscriptionViewModel);
        }

        /// <summary>
        /// This hides the base Dispose, and re-listing IDisposable sends interface calls here. It
        /// adds no cleanup of its own.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
        }
    }
}
