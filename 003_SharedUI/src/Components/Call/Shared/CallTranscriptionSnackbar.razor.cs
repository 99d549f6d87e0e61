/*
 * Listens for transcription notifications from the transcription view model and turns them into
 * MudBlazor snackbar toasts whose body is a CallTranscriptionNotification. The handler is attached
 * in OnInitialized and detached in Dispose. The toast it last added is kept in one field, so each
 * new notification can clear the previous toast before it adds another. The component renders no
 * markup of its own.
 */
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Shared
{
    public class CallTranscriptionSnackbar : NowComponent, IDisposable
    {
        [Inject] private ISnackbar snackbar { get; set; }
        [Inject] private ICallTranscriptionViewModel _callTranscriptionViewModel { get; set; }

        /// <summary>
        /// Holds the toast this component last added, so that a later enabled, disabled or
        /// deactivated code can remove it. It is null when no toast is tracked.
        /// </summary>
        private Snackbar? _transcriptionNotificationSnackbar;

        /// <summary>
        /// Renders nothing, because the component exists only for its event subscription.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
        }

        protected override void OnInitialized()
        {
            InitializeTracking("call", "shared", "callTranscriptionSnackbar");
            SetBindingContext(_callTranscriptionViewModel);
            // This must be paired with the unsubscription in Dispose, or the view model would keep
            // calling this handler after the component is gone.
            _callTranscriptionViewModel.NotificationRaised += HandleTranscriptionNotification;
        }

        /// <summary>
        /// The class lists IDisposable again, so calls through that interface reach this method and
        /// not the hidden base one. It detaches the handler before the base cleanup runs.
        /// </summary>
        public new void Dispose()
        {
            _callTranscriptionViewModel.NotificationRaised -= HandleTranscriptionNotification;
            base.Dispose();
        }

        private void HandleTranscriptionNotification(Utility.Notification.NotificationArgs<CallNotificationCodeDM, object> args)
        {
            var requireInteraction = false;
            var showMessage = false;
            var removePreviousMessage = false;
            string icon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M3 18h12v-2H3v2zM3 6v2h18V6H3zm0 7h18v-2H3v2z\"/>";

            // Any code not listed leaves all three flags false, so it changes nothing. Enabled
            // clears the old toast and shows one that needs interaction. Disabled clears and shows
            // one without that requirement. CallDeactivated only clears.
            switch (args.Code)
            {
                case CallNotificationCodeDM.CallTranscriptionEnabled:
                    removePreviousMessage = true;
                    requireInteraction = true;
                    showMessage = true;
                    break;
                case CallNotificationCodeDM.CallTranscriptionDisabled:
                    removePreviousMessage = true;
                    showMessage = true;
                    break;
                case CallNotificationCodeDM.CallDeactivated:
                    removePreviousMessage = true;
                    break;
            }

            // Removing first means a Disabled toast replaces a lingering Enabled one instead of
            // stacking beside it.
            if (removePreviousMessage && _transcriptionNotificationSnackbar != null)
            {
                snackbar.Remove(_transcriptionNotificationSnackbar);
                _transcriptionNotificationSnackbar = null;
            }

            if (showMessage)
            {
                // The code is passed in as the NotificationCode parameter, which
                // CallTranscriptionNotification uses to choose its text.
                _transcriptionNotificationSnackbar = snackbar.Add<CallTranscriptionNotification>(
                    new Dictionary<string, object?> { { nameof(CallTranscriptionNotification.NotificationCode), args.Code } },
                    Severity.Normal,
                    config =>
                    {
                        config.RequireInteraction = requireInteraction;
                        config.ShowCloseIcon = true;
                        config.Icon = icon;
                    },
                    key: string.Empty);
            }
        }
    }
}
