/*
 * Turns microphone control request notifications from the view model into an Accept/Deny
 * confirmation for the local user, then passes the answer to the view model's accept or reject
 * command. The handler lives from OnInitialized until Dispose, so the two must stay paired when
 * the component changes.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.Resources;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.ParticipantControl
{
    public class MicrophoneControlRequestHelper : NowComponent, IDisposable
    {
        [Inject]
        private IDialogService Dialog { get; set; } = default!;

        [Inject]
        private IMicrophoneControlRequestViewModel _microphoneControlRequestViewModel { get; set; } = default!;

        protected override void OnInitialized()
        {
            InitializeTracking(
                "participantControl",
                "microphoneControlRequestHelper"
                );

            _microphoneControlRequestViewModel.NotificationRaised += HandleMicrophoneControlRequestNotification;
        }

        public new void Dispose()
        {
            // Detaching before base.Dispose keeps the view model from invoking this handler after
            // the component has been torn down.
            _microphoneControlRequestViewModel.NotificationRaised -= HandleMicrophoneControlRequestNotification;
            base.Dispose();
        }

        private async void HandleMicrophoneControlRequestNotification(Utility.Notification.NotificationArgs<CallNotificationCodeDM, object?> args)
        {
            // Both checks must pass: a matching code with a payload of another type opens no
            // dialog.
            if (args.Code == CallNotificationCodeDM.MicrophoneControlRequestReceived)
            {
                if (args.Payload is ParticipantControlEnableRequest request)
                {
                    await ShowMicrophoneControlRequestConfirmationDialog(request);
                }
            }
        }

        private async Task ShowMicrophoneControlRequestConfirmationDialog(ParticipantControlEnableRequest request)
        {
            // The view model's display name for request.RequesterId fills the format item in the
            // localized message.
            var message = string.Format(Strings.EnableMicrophoneRequestConfirmationPartial, _microphoneControlRequestViewModel.GetDisplayName(request.RequesterId));
            var result = await OkCancelDialog.ShowOkCancelDialog(Dialog, string.Empty, "confirmMicrophoneControlRequest", message, false, Strings.Accept, Strings.Deny).Result;
           
            if (result?.Canceled == false)
            {
                // The accept command gets the whole request, while the reject command below is run
                // with null.
                await _microphoneControlRequestViewModel.AcceptMicrophoneControlRequestCommand.ExecuteAsync(request);
            }
            else
            {
                await _microphoneControlRequestViewModel.RejectMicrophoneControlRequestCommand.ExecuteAsync(null);
            }
        }
    }
}
