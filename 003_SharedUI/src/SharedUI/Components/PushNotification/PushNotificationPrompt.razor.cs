/*
 * Shows two view-model-driven popups: one asking to allow push notifications and one offering to
 * install the app as a PWA. Initialization reads each popup's starting state, then subscribes to
 * changes of the push-prompt flag. Dispose removes that same subscription. Answers are forwarded
 * to the view model, except accepting the install offer.
 */
using Microsoft.AspNetCore.Components;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels;

namespace Selrodex.UnifiedClient.SharedUI.Components.PushNotification
{
    /// <summary>
    /// A component that prompts the user to allow push notifications
    /// </summary>
    public partial class PushNotificationPrompt : NowComponent, IDisposable
    {
        private bool _installPopupOpen;
        /// <summary>
        /// Set only when the user accepts the install offer; cleared together with
        /// _installPopupOpen in HideInstallPwaAsync.
        /// </summary>
        private bool _showInstallInstructions;
        private bool _pushPopupOpen;
        
        [Inject]
        private IPushNotificationPromptViewModel viewModel { set; get; }

        protected override async Task OnInitializedAsync()
        {
            InitializeTracking("pushnotifications", "prompt");
            SetBindingContext(viewModel);
            _pushPopupOpen = viewModel.ShowPromptForPushNotifications;
            _installPopupOpen = await viewModel.GetShowPromptForPwaInstallAsync();
            
            // Registered after the initial read so later changes of the flag keep _pushPopupOpen
            // in step; Dispose must remove this same handler.
            viewModel.RegisterPropertyChangedCallback(
                nameof(viewModel.ShowPromptForPushNotifications), 
                HandleShowPromptForPushNotificationsChanged);
        }

        public void Dispose()
        {
            viewModel.RemovePropertyChangedCallback(
                nameof(viewModel.ShowPromptForPushNotifications), 
                HandleShowPromptForPushNotificationsChanged);
            
            base.Dispose();
        }

        private void HandleShowPromptForPushNotificationsChanged()
        {
            _pushPopupOpen = viewModel.ShowPromptForPushNotifications;
            InvokeStateHasChanged();
        }
        
        private async Task AllowDenyPushNotificationsAsync(bool allow)
        {
            // Cleared before the awaited call, so the popup stays hidden even if the view model
            // call fails.
            _pushPopupOpen = false;
            
            if (allow)
            {
                await viewModel.AllowPushNotificationsAsync();
            }
            else
            {
                await viewModel.DenyPushNotificationsAsync();
            }
        }

        private async Task PwaInstallAsync(bool install)
        {
            if (install)
            {
                // Accepting keeps the popup open to show instructions and tells the view model
                // nothing; only declining is reported.
                _showInstallInstructions = true;
            }
            else
            {
                _installPopupOpen = false;
                await viewModel.DenyPwaInstallAsync();
            }
        }

        private void HideInstallPwaAsync()
        {
            _installPopupOpen = false;
            _showInstallInstructions = false;
        }
    }
}
