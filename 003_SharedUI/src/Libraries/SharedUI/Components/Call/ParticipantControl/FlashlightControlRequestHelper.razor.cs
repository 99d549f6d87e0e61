/*
 * Handles flashlight control requests from the view model. A notification carrying a
 * ParticipantControlEnableRequest opens an Accept/Deny dialog with the requester's display name,
 * and the user's choice decides which view model command runs. Subscribing in OnInitialized and
 * unsubscribing in Dispose bracket the component's lifetime.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.Resources;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.ParticipantControl
{
    public class FlashlightControlRequestHelper : NowComponent, IDisposable
    {
        [Inject]
        private IDialogService Dialog { get; set; } = default!;

        [Inject]
        private IFlashlightControlRequestViewModel _flashlightControlRequestViewModel { get; set; } = default!;

        protected override void OnInitialized()
        {
            InitializeTracking(
                "participantControl",
                "flashlightControlRequestHelper"
                );

            // Each instance adds its own handler, so every live instance of this helper opens its
            // own dialog for the same notification.
            _flashlightControlRequestViewModel.NotificationRaised += HandleFlashlightControlRequestNotification;
        }

        public new void Dispose()
        {
            _flashlightControlRequestViewModel.NotificationRaised -= HandleFlashlightControlRequestNotification;
            base.Dispose();
        }

        /// <summary>
        /// Being async void lets the event raiser continue without waiting for the dialog. The code
        /// and payload type checks filter out everything except received flashlight requests.
        /// </summary>
        private async void HandleFlashlightControlRequestNotification(Utility.Notification.NotificationArgs<CallNotificationCodeDM, object?> args)
        {
            if (args.Code == CallNotificationCodeDM.FlashlightControlRequestReceived)
            {
                if (args.Payload is ParticipantControlEnableRequest request)
                {
                    await ShowFlashlightControlRequestConfirmationDialog(request);
                }
            }
        }

        private async Task ShowFlashlightControlRequestConfirmationDialog(ParticipantControlEnableRequest request)
        {
            var message = string.Format(Strings.EnableFlashlightRequestConfirmationPartialPartial, _flashlightControlRequestViewModel.GetDisplayName(request.RequesterId));
            var result = await OkCancelDialog.ShowOkCancelDialog(Dialog, string.Empty, "confirmCameraControlRequest", message, false, Strings.Accept, Strings.Deny).Result;

            // Accepting requires a result that exists and was not canceled. A canceled result and
            // a null result both land in the else branch.
            if (result?.Canceled == false)
            {
                await _flashlightControlRequestViewModel.AcceptFlashlightControlRequestCommand.ExecuteAsync(request);
            }
            else
            {
                await _flashlightControlRequestViewModel.RejectFlashlightControlRequestCommand.ExecuteAsync(null);
            }
        }
    }
}
