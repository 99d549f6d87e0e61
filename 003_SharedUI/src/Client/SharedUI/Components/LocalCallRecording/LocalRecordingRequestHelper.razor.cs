/*
 * Answers incoming local recording requests with an accept/deny dialog. OnInitialized subscribes
 * to the request view model's NotificationRaised event and Dispose removes the handler. The
 * handler acts only on LocalRecordingRequestReceived notifications whose payload is a
 * LocalRecordingRequest; it then shows an OkCancelDialog naming the requester and runs the accept
 * or reject command depending on the answer.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.LocalCallRecording
{
    public class LocalRecordingRequestHelper : NowComponent, IDisposable
    {

        #region Settings

        [Inject]
        private IDialogService Dialog { get; set; }

        [Inject]
        private ILocalRecordingRequestViewModel _localRecordingRequestViewModel { get; set; }
        #endregion Settings

        #region Component Lifecycle Methods

        /// <inheritdoc/>
        protected override void OnInitialized()
        {
            InitializeTracking("localCallRecording", "localRecordingRequestHelper");
            _localRecordingRequestViewModel.NotificationRaised += HandleLocalRecordingRequestNotification;
        }

        /// <inheritdoc/>
        public new void Dispose()
        {
            _localRecordingRequestViewModel.NotificationRaised -= HandleLocalRecordingRequestNotification;
            base.Dispose();
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// The event takes a void-returning handler, so the dialog is awaited in here and the code
        /// raising the event doesn't wait for the user's answer.
        /// </summary>
        private async void HandleLocalRecordingRequestNotification(Utility.Notification.NotificationArgs<CallNotificationCodeDM, object> args)
        {
            if (args.Code == CallNotificationCodeDM.LocalRecordingRequestReceived)
            {
                // The pattern match skips null payloads and payloads of other types.
                if(args.Payload is LocalRecordingRequest localRecordingRequest)
                {
                    await ShowLocalRecordingRequestConfirmationDialog(localRecordingRequest);
                }

            }
        }
        #endregion

        #region Private Methods

        private async Task ShowLocalRecordingRequestConfirmationDialog(LocalRecordingRequest localRecordingRequest)
        {
            // The requester's display name is looked up by RequesterId and inserted into the
            // localized format string.
            string content = string.Format(Strings.StartRecordingRequestConfirmationPartial, _localRecordingRequestViewModel.GetDisplayName(localRecordingRequest.RequesterId));
            // Passes an empty title, the dialog id, the message and the Accept and Deny strings as
            // button labels.
            var options = OkCancelDialog.ShowOkCancelDialog(Dialog,
                                                            string.Empty,
                                                            "confirmLocalRecordingRequest",
                                                            content,
                                                            false,
                                                            Strings.Accept,
                                                            Strings.Deny);
            DialogResult result = await options.Result;
            // A null result counts as canceled, so a dialog closed without a result rejects; only
            // a non-canceled result accepts.
            if (!(result?.Canceled ?? true))
            {
                await _localRecordingRequestViewModel.AcceptLocalRecordingRequestCommand.ExecuteAsync(localRecordingRequest);
            }
            else
            {
                // Reject runs with a null parameter, while accept receives the request itself.
                await _localRecordingRequestViewModel.RejectLocalRecordingRequestCommand.ExecuteAsync(null);
            }
        }
        #endregion
    }
}
