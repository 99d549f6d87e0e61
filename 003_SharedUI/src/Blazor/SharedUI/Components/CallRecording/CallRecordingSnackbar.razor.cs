/*
 * Raises MudBlazor snackbars for call recording events and renders no markup itself. OnInitialized
 * subscribes HandleRecordingNotification to the view model's NotificationRaised event, and Dispose
 * unsubscribes it. At most one recording snackbar is tracked in _recordingNotificationSnackbar. A
 * started or stopped code removes the current snackbar and adds a new CallRecordingNotification
 * snackbar that needs interaction. CallDeactivated only removes it, and other codes are ignored.
 */
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Strings = Selrodex.UnifiedClient.Resources.Strings;

namespace Selrodex.UnifiedClient.SharedUI.Components.CallRecording
{
    public class CallRecordingSnackbar : NowComponent, IDisposable
    {
        /// <summary>
        /// Holds the one snackbar this component owns, so a later event can remove it; null when
        /// none is shown.
        /// </summary>
        private Snackbar _recordingNotificationSnackbar;

        [Inject]
        private ISnackbar snackbar { get; set; } = default!;

        [Inject]
        private Selrodex.UnifiedClient.ViewModels.Call.ICallRecordingViewModel callRecordingViewModel { get; set; } = default!;

        /// <summary>
        /// Left empty on purpose: the component exists for its event subscription, and the
        /// snackbars are shown by the ISnackbar service, not in this render tree.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
        }

        protected override void OnInitialized()
        {
            InitializeTracking("callRecording", "snackbar");
            SetBindingContext(callRecordingViewModel);
            // Must stay paired with the unsubscription in Dispose. Otherwise the view model keeps
            // a reference to this instance, and the handler keeps running after the component is
            // gone.
            callRecordingViewModel.NotificationRaised += HandleRecordingNotification;
        }

        public new void Dispose()
        {
            callRecordingViewModel.NotificationRaised -= HandleRecordingNotification;
            base.Dispose();
        }

        private void HandleRecordingNotification(Utility.Notification.NotificationArgs<CallNotificationCodeDM, object> args)
        {
            bool requireInteraction = false;
            bool showRecordingNotificationSnackbar = false;
            bool removeRecordingNotificationSnackbar = false;

            // Codes without a case leave all three flags false, so the handler does nothing for
            // them.
            switch (args.Code)
            {
                case CallNotificationCodeDM.CallRecordingStarted:
                    requireInteraction = true;
                    removeRecordingNotificationSnackbar = true;
                    showRecordingNotificationSnackbar = true;
                    break;
                case CallNotificationCodeDM.CallRecordingStopped:
                    requireInteraction = true;
                    removeRecordingNotificationSnackbar = true;
                    showRecordingNotificationSnackbar = true;
                    break;
                // The call has ended, so the old snackbar is cleared and no new one is added.
                case CallNotificationCodeDM.CallDeactivated:
                    removeRecordingNotificationSnackbar = true;
                    break;
            }

            // The null check covers the first event, before any snackbar exists, and the case
            // after a deactivation has already cleared it.
            if (removeRecordingNotificationSnackbar && _recordingNotificationSnackbar != null)
            {
                snackbar.Remove(_recordingNotificationSnackbar);
                // Cleared so a later CallDeactivated does not try to remove the same snackbar
                // twice.
                _recordingNotificationSnackbar = null;
            }

            if (showRecordingNotificationSnackbar)
            {
                // The dictionary key must match the NotificationCode parameter name on
                // CallRecordingNotification, or the code will not reach that component.
                _recordingNotificationSnackbar = snackbar.Add<CallRecordingNotification>(
                    new Dictionary<string, object?>()
                    {
                        { "NotificationCode", args.Code },
                    },
                    Severity.Normal,
                    config =>
                    {
                        // True for both codes that reach this point, since only started and
                        // stopped set showRecordingNotificationSnackbar.
                        config.RequireInteraction = requireInteraction;
                        config.ShowCloseIcon = true;
                        config.Icon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 7c-2.76 0-5 2.24-5 5s2.24 5 5 5 5-2.24 5-5-2.24-5-5-5zm0-5C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.42 0-8-3.58-8-8s3.58-8 8-8 8 3.58 8 8-3.58 8-8 8z\"/>";
                    });
            }
        }
    }
}
