/*
 * Renders the body text of a local recording snackbar as one MudText line whose message depends on
 * the NotificationCode parameter. Only the started and stopped codes produce text; any other code
 * renders nothing.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.LocalCallRecording
{
    public class LocalCallRecordingNotification : NowComponent, IDisposable
    {

        #region Settings
        /// <summary>
        /// Set by LocalCallRecordingSnackBar through the parameter dictionary it passes to
        /// ISnackbar.Add.
        /// </summary>
        [Parameter]
        public CallNotificationCodeDM NotificationCode { get; set; }

        [Inject]
        private ILocalRecordingRequestViewModel localRecordingRequestViewModel { get; set; }
        #endregion Settings

        #region Rendering
        /// <inheritdoc/>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Starts empty so that codes other than started and stopped fail the whitespace check
            // below and emit no markup.
            string message = string.Empty;
            if (NotificationCode == CallNotificationCodeDM.LocalRecordingStarted)
            {
                message = Strings.VideoClipStarted;
            }
            else if (NotificationCode == CallNotificationCodeDM.LocalRecordingStopped)
            {
                message = Strings.VideoClipEnded;
            }

            if (!string.IsNullOrWhiteSpace(message))
            {
                builder.OpenComponent<MudText>(0);
                builder.AddComponentParameter(1, "Typo", Typo.body2);
                builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(3, message)));
                builder.CloseComponent();
            }
        }
        #endregion

        #region Component Lifecycle Methods
        /// <inheritdoc/>
        protected override void OnInitialized()
        {
            InitializeTracking("localCallRecording", "notification");
            // Binds the request view model even though rendering reads only NotificationCode.
            SetBindingContext(localRecordingRequestViewModel);
        }

        /// <inheritdoc/>
        public new void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
