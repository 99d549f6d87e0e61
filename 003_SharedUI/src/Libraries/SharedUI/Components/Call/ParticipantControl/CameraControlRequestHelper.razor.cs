/*
 * Shows an Accept/Deny dialog naming the requester whenever the view model reports a received
 * camera control request, then runs the matching accept or reject command. The handler is attached
 * in OnInitialized and detached in Dispose, so the view model stops calling this component once it
 * is disposed.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.Resources;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.ParticipantControl
{
    public class CameraControlRequestHelper : NowComponent, IDisposable
    {
        [Inject]
        private IDialogService Dialog { get; set; } = default!;

        [Inject]
        private ICameraControlRequestViewModel _cameraControlRequestViewModel { get; set; } = default!;

        protected override void OnInitialized()
        {
            InitializeTracking(
                "participantControl",
                "cameraControlRequestHelper"
                );

            _cameraControlRequestViewModel.NotificationRaised += HandleCameraControlRequestNotification;
        }

        /// <summary>
        /// IDisposable is listed again on this class, so calls through the interface reach this
        /// hiding method. It detaches the handler before calling the base Dispose.
        /// </summary>
        public new void Dispose()
        {
            _cameraControlRequestViewModel.NotificationRaised -= HandleCameraControlRequestNotification;
            base.Dispose();
        }

        private async void HandleCameraControlRequestNotification(Utility.Notification.NotificationArgs<CallNotificationCodeDM, object?> args)
        {
            // Other notification codes, and payloads of any other type, are ignored without
            // showing a dialog.
            if (args.Code == CallNotificationCodeDM.CameraControlRequestReceived)
            {
                if (args.Payload is ParticipantControlEnableRequest request)
                {
                    await ShowCameraControlRequestConfirmationDialog(request);
                }
            }
        }

        private async Task ShowCameraControlRequestConfirmationDialog(ParticipantControlEnableRequest request)
        {
            var message = string.Format(Strings.EnableCameraRequestConfirmationPartial, _cameraControlRequestViewModel.GetDisplayName(request.RequesterId));
            var result = await OkCancelDialog.ShowOkCancelDialog(Dialog, string.Empty, "confirmCameraControlRequest", message, false, Strings.Accept, Strings.Deny).Result;

            // Only a result that exists and was not canceled counts as acceptance. A null result
            // gives null == false, which is false, so that case also runs the reject command.
            if (result?.Canceled == false)
            {
                await _cameraControlRequestViewModel.AcceptCameraControlRequestCommand.ExecuteAsync(request);
            }
            else
            {
                await _cameraControlRequestViewModel.RejectCameraControlRequestCommand.ExecuteAsync(null);
            }
        }
    }
}
