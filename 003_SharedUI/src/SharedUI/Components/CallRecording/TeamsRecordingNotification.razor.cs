/*
 * Renders one body2 MudText line saying that a Teams user started or stopped recording, chosen
 * from the NotificationCode parameter. Any other code leaves the message empty, so the component
 * renders no markup at all. TeamsRecordingSnackbar uses this component as snackbar content and
 * passes the code in as that parameter.
 */
using Microsoft.AspNetCore.Components;

using MudBlazor;

using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models;

using System;

namespace Selrodex.UnifiedClient.SharedUI.Components.CallRecording
{
    public class TeamsRecordingNotification : NowComponent, IDisposable
    {
        [Inject] private ICallRecordingViewModel callRecordingViewModel { get; set; } = default!;

        [Parameter] public CallNotificationCodeDM NotificationCode { get; set; }
       
        protected override void OnInitialized()
        {
            InitializeTracking("callRecording", new[] { "teamsNotification" });
            SetBindingContext(callRecordingViewModel);
        }

        public void Dispose()
        {
            base.Dispose();
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // The empty default decides the result for codes other than started or stopped: the
            // IsNullOrWhiteSpace check below then skips rendering.
            string message = string.Empty;

            if (NotificationCode == CallNotificationCodeDM.TeamsRecordingStarted)
            {
                message = Strings.TeamsUserStartedRecordingNotification;
            }
            else if (NotificationCode == CallNotificationCodeDM.TeamsRecordingStopped)
            {
                message = Strings.TeamsUserStoppedRecordingNotification;
            }

            if (!string.IsNullOrWhiteSpace(message))
            {
                // The sequence numbers 0 to 3 are fixed literals so Blazor's render diffing can
                // match frames between renders.
                __builder.OpenComponent<MudText>(0);
                __builder.AddComponentParameter(1, "Typo", Typo.body2);
                // The child content fragment captures the local message, so the text is fixed when
                // this render runs.
                __builder.AddAttribute(2, "ChildContent", (RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
                    __builder2.AddContent(3, message);
                }));
                __builder.CloseComponent();
            }
        }
    }
}
