/*
 * Shows selected app-configuration errors from the injected view model as MudBlazor snackbars, and
 * renders no markup of its own. OnInitialized subscribes the handler to the view model's
 * NotificationRaised event, and Dispose removes it before disposing the base. The handler acts on
 * three notification codes and ignores every other code.
 */
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration
{
    public class AppConfigurationNotificationsPanel : NowComponent, IDisposable
    {
        [Inject] private ISnackbar Snackbar { get; set; } = null!;

        [Inject]
        private IBaseAppConfigurationViewModel appConfigurationViewModel { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
        }

        protected override void OnInitialized()
        {
            InitializeTracking("appConfiguration", [ "notificationsPanel" ]);
            // This subscription is paired with the removal in Dispose. Without that removal, the
            // view model's event would keep a reference to this component after it is gone.
            appConfigurationViewModel.NotificationRaised += HandleAppConfigurationNotification;
        }

        public new void Dispose()
        {
            appConfigurationViewModel.NotificationRaised -= HandleAppConfigurationNotification;

            base.Dispose();
        }

        /// <summary>
        /// The handler turns a matching notification into a single error snackbar that carries the
        /// notification's message.
        /// </summary>
        private void HandleAppConfigurationNotification(Utility.Notification.NotificationArgs<AppConfigurationNotificationCodeDM, object> args)
        {
            if (args.Code == AppConfigurationNotificationCodeDM.RemoteAppSettingsRetrievalFailed ||
                args.Code == AppConfigurationNotificationCodeDM.IdaDocumentSourceError ||
                args.Code == AppConfigurationNotificationCodeDM.UserManagementError)
            {
                // Clearing first removes any snackbars already on screen, so only the newest error
                // is visible.
                Snackbar.Clear();
                // This sets the position on the snackbar service's configuration, not on this one
                // message.
                Snackbar.Configuration.PositionClass = Defaults.Classes.Position.BottomLeft;
                Snackbar.Add(args.Message, Severity.Error, config =>
                {
                    // The snackbar stays until the user closes it with the close icon, and it
                    // remains visible across page navigation.
                    config.RequireInteraction = true;
                    config.ShowCloseIcon = true;
                    config.CloseAfterNavigation = false;
                });
            }
        }
    }
}
