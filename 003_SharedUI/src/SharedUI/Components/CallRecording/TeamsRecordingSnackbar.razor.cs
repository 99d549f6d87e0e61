/*
 * Shows at most one Teams recording snackbar at a time, reacting to the call recording view
 * model's NotificationRaised event. The handler is attached in OnInitialized and detached in
 * Dispose. While the component is alive, the current snackbar handle is kept in
 * _recordingNotificationSnackbar. The started and stopped codes replace any existing snackbar with
 * a new TeamsRecordingNotification. CallDeactivated only removes the current one.
 */
using Microsoft.AspNetCore.Components;

using MudBlazor;

using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models;

using System;

namespace Selrodex.UnifiedClient.SharedUI.Components.CallRecording
{
    public class TeamsRecordingSnackbar : NowComponent, IDisposable
    {
        [Inject] private ISnackbar snackbar { get; set; } = default!;
        [Inject] private ICallRecordingViewModel callRecordingViewModel { get; set; } = default!;
        /// <summary>
        /// Holds the snackbar currently shown by this component, or null, so a later notification
        /// can remove it.
        /// </summary>
        private Snackbar? _recordingNotificationSnackbar;

        protected override void OnInitialized()
        {
            InitializeTracking("callRecording", new[] { "teamsSnackbar" });
            SetBindingContext(callRecordingViewModel);
            callRecordingViewModel.NotificationRaised += HandleRecordingNotification;
        }

        public void Dispose()
        {
            // Detaching the handler stops later notifications from reaching a disposed component.
            callRecordingViewModel.NotificationRaised -= HandleRecordingNotification;
            base.Dispose();
        }

        private void HandleRecordingNotification(Utility.Notification.NotificationArgs<CallNotificationCodeDM, object> args)
        {
            bool requireInteraction = false;
            bool shouldDisplaySnackbar = false;
            bool shouldClearExistingSnackbar = false;

            // Codes not listed leave all three flags false, so the handler does nothing for them.
            switch (args.Code)
            {
                case CallNotificationCodeDM.TeamsRecordingStarted:
                    requireInteraction = true;
                    shouldDisplaySnackbar = true;
                    shouldClearExistingSnackbar = true;
                    break;
                case CallNotificationCodeDM.TeamsRecordingStopped:
                    requireInteraction = false;
                    shouldDisplaySnackbar = true;
                    shouldClearExistingSnackbar = true;
                    break;
                case CallNotificationCodeDM.CallDeactivated:
                    shouldClearExistingSnackbar = true;
                    break;
            }

            // Removing the old snackbar first keeps them from stacking; for example, started then
            // stopped leaves only the stopped snackbar.
            if (shouldClearExistingSnackbar && _recordingNotificationSnackbar != null)
            {
                snackbar.Remove(_recordingNotificationSnackbar);
                _recordingNotificationSnackbar = null;
            }

            if (shouldDisplaySnackbar)
            {
                // The parameter dictionary is keyed by nameof, so renaming the property keeps the
                // binding intact.
                _recordingNotificationSnackbar = snackbar.Add<TeamsRecordingNotification>(
                    new() { [nameof(TeamsRecordingNotification.NotificationCode)] = args.Code },
                    Severity.Normal,
                    config =>
                    {
                        // A started snackbar stays until the user closes it, while a stopped
                        // snackbar can hide on its own.
                        config.RequireInteraction = requireInteraction;
                        config.ShowCloseIcon = true;

                        config.Icon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 7c-2.76 0-5 2.24-5 5s2.24 5 5 5 5-2.24 5-5-2.24-5-5-5zm0-5C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.42 0-8-3.58-8-8s3.58-8 8-8 8 3.58 8 8-3.58 8-8 8z\"/>";
                    },
                    key: "");
            }
        }
    }
}
