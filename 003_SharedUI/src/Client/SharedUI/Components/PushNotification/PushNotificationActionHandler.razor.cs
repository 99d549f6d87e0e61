/*
 * Decides where a chat notification's go-to-thread action opens the chat: in the active call, in a
 * mobile drawer, or on the chat page. OnInitialized binds the view model and subscribes the
 * handler to its event, and Dispose unsubscribes it before base disposal so the view model stops
 * calling a disposed component.
 */
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels;

using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.SharedUI.Components.PushNotification
{
    public partial class PushNotificationActionHandler : NowComponent, IDisposable
    {
        #region Injected Services        

        [Inject]
        IPushNotificationActionHandlerViewModel viewModel { get; set; }

        [Inject]
        IDrawerManager drawerManager { get; set; }

        [Inject]
        NavigationManager navManager { get; set; }

        #endregion

        #region Lifecycle Methods 

        protected override void OnInitialized()
        {
            InitializeTracking("push", "actionHandler");
            SetBindingContext(viewModel);
            StartProcessingBreakpointChanges();
            viewModel.ChatGoToThreadActionEventHandler += HandleChatGoToThreadActionEvent;
        }

        public new void Dispose()
        {
            viewModel.ChatGoToThreadActionEventHandler -= HandleChatGoToThreadActionEvent;
            base.Dispose();
        }

        #endregion

        #region Event Handlers

        private void HandleChatGoToThreadActionEvent(object sender, ChatGoToThreadActionEventArgs e)
        {
            // The in-call path is used only when the action targets the active call and the user
            // is already on a /call page; otherwise the chat opens outside the call.
            if (e.ForActiveCall && navManager.IsOnBasePage("/call"))
            {
                viewModel.RaiseOpenChatInCallFromNotificationCommand.Execute(null);
            }
            else
            {
                // On mobile the drawer opens on the thread from the event, even when already on
                // the chat page.
                if (LayoutViewModel.IsMobile)
                {
                    drawerManager.OpenChatDrawer(e.ChatThreadId);
                }
                else if (!navManager.IsOnBasePage("/chat"))
                {
                    navManager.NavigateTo("/chat", false);
                }
            }
        }
        #endregion
    }
}
