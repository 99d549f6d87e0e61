/*
 * Shows a MudBlazor snackbar when the request view model reports that local recording started or
 * stopped, and removes it when the call is deactivated. OnInitialized subscribes
 * HandleRecordingNotification to NotificationRaised and Dispose unsubscribes it. The handler keeps
 * at most one snackbar from this component in _recordingNotificationSnackbar, removing the
 * previous one before adding the next. The snackbar body is a LocalCallRecordingNotification given
 * the same notification code.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.LocalCallRecording
{
    public class LocalCallRecordingSnackBar : NowComponent, IDisposable
    {
        private const string c_localCallRecordingIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 7c-2.76 0-5 2.24-5 5s2.24 5 5 5 5-2.24 5-5-2.24-5-5-5zm0-5C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.42 0-8-3.58-8-8s3.58-8 8-8 8 3.58 8 8-3.58 8-8 8z\"/>";

        #region Settings

        [Inject]
        private ISnackbar snackbar { get; set; }

        [Inject]
        private ILocalRecordingRequestViewModel localRecordingRequestViewModel { get; set; }
        #endregion Settings

        #region Fields

        /// <summary>
        /// The snackbar this component last added, or null when none was added or it was removed
        /// here.
        /// </summary>
        private Snackbar _recordingNotificationSnackbar;
        #endregion Fields

        #region Component Lifecycle Methods

        /// <inheritdoc/>
        protected override void OnInitialized()
        {
            InitializeTracking("localCallRecording", "snackbar");
            SetBindingContext(localRecordingRequestViewModel);
            localRecordingRequestViewModel.NotificationRaised += HandleRecordingNotification;
        }

        /// <inheritdoc/>
        public new void Dispose()
        {
            // Unsubscribing releases the view model's reference to this component's handler.
            localRecordingRequestViewModel.NotificationRaised -= HandleRecordingNotification;
            base.Dispose();
        }
        #endregion

        #region Event Handlers

        private void HandleRecordingNotification(Utility.Notification.NotificationArgs<CallNotificationCodeDM, object> args)
        {
            // All flags start false, so codes the switch doesn't list leave any current snackbar
            // alone and show nothing.
            bool requireInteraction = false;
            bool showSnackbar = false;
            bool removeActiveSnackbar = false;

            switch (args.Code)
            {
                // Started and stopped set identical flags; only the code passed into the snackbar
                // body tells them apart.
                case CallNotificationCodeDM.LocalRecordingStarted:
                    requireInteraction = true;
                    removeActiveSnackbar = true;
                    showSnackbar = true;
                    break;
                case CallNotificationCodeDM.LocalRecordingStopped:
                    requireInteraction = true;
                    removeActiveSnackbar = true;
                    showSnackbar = true;
                    break;
                // Call end clears the snackbar without showing a new one.
                case CallNotificationCodeDM.CallDeactivated:
                    removeActiveSnackbar = true;
                    break;
            }

            // The null check covers the first notification and the case where an earlier
            // CallDeactivated already cleared the field.
            if (removeActiveSnackbar && _recordingNotificationSnackbar != null)
            {
                snackbar.Remove(_recordingNotificationSnackbar);
                _recordingNotificationSnackbar = null;
            }
            if(showSnackbar)
            {
                // Example: a started notification followed by a stopped one removes the first
                // snackbar, leaving only the stopped one.
                _recordingNotificationSnackbar = snackbar.Add<LocalCallRecordingNotification>(
                new Dictionary<string, object>()
                {
                    {
                        nameof(LocalCallRecordingNotification.NotificationCode),
                        args.Code
                    }
                },
                Severity.Normal, config =>
                {
                    // True for both started and stopped, so the snackbar stays until it is closed
                    // or removed here.
                    config.RequireInteraction = requireInteraction;
                    config.ShowCloseIcon = true;
                    config.Icon = c_localCallRecordingIcon;
                });
            }
        }
        #endregion
    }
}
