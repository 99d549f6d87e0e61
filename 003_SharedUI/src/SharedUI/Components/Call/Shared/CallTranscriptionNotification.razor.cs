/*
 * Renders the body text of a transcription toast. The NotificationCode parameter selects the
 * started or stopped string, and any other code renders nothing. The component binds to the
 * transcription view model but reads no value from it.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Shared
{
    public class CallTranscriptionNotification : NowComponent, IDisposable
    {
        [Inject] private ICallTranscriptionViewModel viewModel { get; set; }

        [Parameter] public CallNotificationCodeDM NotificationCode { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // The message stays empty for codes other than Enabled and Disabled, so the whitespace
            // check below skips the MudText entirely.
            string message = string.Empty;
            if (NotificationCode == CallNotificationCodeDM.CallTranscriptionEnabled)
            {
                message = Strings.CallTranscriptionStartedNotification;
            }
            else if (NotificationCode == CallNotificationCodeDM.CallTranscriptionDisabled)
            {
                message = Strings.CallTranscriptionStoppedNotification;
            }

            if (!string.IsNullOrWhiteSpace(message))
            {
                __builder.OpenComponent<MudText>(0);
                __builder.AddComponentParameter(1, "Typo", Typo.body2);
                __builder.AddAttribute(2, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder2) =>
                {
                    __builder2.AddContent(3, message);
                }));
                __builder.CloseComponent();
            }
        }

        protected override void OnInitialized()
        {
            InitializeTracking("call", "shared", "callTranscriptionNotification");
            SetBindingContext(viewModel);
        }

        /// <summary>
        /// Re-listing IDisposable routes interface calls here instead of to the hidden base method.
        /// This method only forwards to the base Dispose.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
        }
    }
}
