/*
 * Produces the body text of a call recording snackbar from NotificationCode. CallRecordingStarted
 * renders one line. CallRecordingStopped renders one line, plus a second when the view model
 * reports ACS recording as active but not started. Any other code leaves both messages empty and
 * renders nothing. CallRecordingSnackbar creates this component and passes the code through its
 * parameter dictionary.
 */
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Strings = Selrodex.UnifiedClient.Resources.Strings;

namespace Selrodex.UnifiedClient.SharedUI.Components.CallRecording
{
    public class CallRecordingNotification : NowComponent, IDisposable
    {

        [Inject]
        private Selrodex.UnifiedClient.ViewModels.Call.ICallRecordingViewModel callRecordingViewModel { get; set; } = default!;

        [Parameter]
        public CallNotificationCodeDM NotificationCode { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            string message = string.Empty;
            // Stays empty unless the stopped branch sets it, so the second MudText is skipped for
            // every other code.
            string additionalInfoMessage = string.Empty;

            if (NotificationCode == CallNotificationCodeDM.CallRecordingStarted)
            {
                message = Strings.CallRecordingStartedNotification;
            }
            else if (NotificationCode == CallNotificationCodeDM.CallRecordingStopped)
            {
                message = Strings.CallRecordingStoppedNotification;
                // Both flags are read when the component renders. Active with started false adds
                // the extra line; active with started true, or not active, adds nothing.
                if (callRecordingViewModel.IsAcsRecordingActive && !callRecordingViewModel.IsAcsRecordingStarted)
                {
                    additionalInfoMessage = Strings.CallRecordingStoppedAdditionalInformation;
                }
            }

            // Guards against codes that match neither branch, so those render an empty component
            // instead of blank text rows.
            if (!string.IsNullOrWhiteSpace(message))
            {
                builder.OpenComponent<MudText>(0);
                builder.AddComponentParameter(1, "Typo", Typo.body2);
                builder.AddAttribute(2, "ChildContent", (RenderFragment)(textBuilder =>
                {
                    textBuilder.AddContent(3, message);
                }));
                builder.CloseComponent();
            }

            if (!string.IsNullOrWhiteSpace(additionalInfoMessage))
            {
                // Sequence numbers 4–7 differ from the first block's 0–3 so that the two
                // conditional MudText frames diff independently.
                builder.OpenComponent<MudText>(4);
                builder.AddComponentParameter(5, "Typo", Typo.body2);
                builder.AddAttribute(6, "ChildContent", (RenderFragment)(textBuilder =>
                {
                    textBuilder.AddContent(7, additionalInfoMessage);
                }));
                builder.CloseComponent();
            }
        }

        protected override void OnInitialized()
        {
            InitializeTracking("callRecording", "notification");
            SetBindingContext(callRecordingViewModel);
        }

        public new void Dispose()
        {
            base.Dispose();
        }
    }
}
