/*
 * Connects two view-model events to the UI. On initialization it subscribes to link-click events
 * from the branch view model and to join-meeting notifications. Dispose removes both handlers so
 * the view models stop holding this component. A clicked link leads to navigation to the join
 * route, and a notification opens either a join dialog or an error snackbar.
 */
using System;
using MudBlazor;

using Microsoft.AspNetCore.Components;

using ViewModels = Selrodex.UnifiedClient.ViewModels;

using Strings = Selrodex.UnifiedClient.Resources.Strings;
using Selrodex.UnifiedClient.ViewModels.Branch;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.Utility.Notification;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Meetings
{
    public partial class JoinMeetingHelper : NowComponent, IDisposable 
    {
        [Inject] private NavigationManager navigationManager { get; set; } = default!;
        [Inject] private ISnackbar snackbar { get; set; } = default!;
        [Inject] private IDialogService dialog { get; set; } = default!;
        [Inject] private IDrawerManager drawerManager { get; set; } = default!;
        [Inject] private IJoinMeetingViewModel joinMeetingViewModel { get; set; } = default!;
        [Inject] private IBranchIOViewModel branchIOViewModel { get; set; } = default!;




        protected override void OnInitialized()
        {
            InitializeTracking("call", "meetings", "joinMeetingHelper");

            // These subscriptions are paired with the removals in Dispose; a handler added without
            // a removal keeps this component reachable from the view model.
            branchIOViewModel.BranchJoinCallLinkClicked += HandleBranchJoinCallLinkClicked;
            joinMeetingViewModel.NotificationRaised += HandleJoinMeetingNotification;
        }



        /// <summary>
        /// Because the class lists IDisposable again, interface calls map to this method, which
        /// unsubscribes before running the base Dispose.
        /// </summary>
        public new void Dispose()
        {
            branchIOViewModel.BranchJoinCallLinkClicked -= HandleBranchJoinCallLinkClicked;
            joinMeetingViewModel.NotificationRaised -= HandleJoinMeetingNotification;

            base.Dispose();
        }


        private void HandleBranchJoinCallLinkClicked(object? sender, BranchJoinCallLinkClickedEventArgs e)
        {
            // The link's parameters are appended to the join path exactly as received.
            var uri = "/join" + e.JoinParameters;

            // When the computed uri equals the current Uri, both drawer closing and navigation are
            // skipped.
            if (uri != navigationManager.Uri)
            {
                // The returned task is not awaited, so navigation begins without waiting for the
                // drawers to close.
                drawerManager.CloseOpenDrawersAsync();
                navigationManager.NavigateTo(uri);
            }
        }



        private void HandleJoinMeetingNotification(NotificationArgs<JoinMeetingNotificationCodeDM, object> notification)
        {
            // Codes not handled here produce no UI.
            switch (notification.Code)
            {
                case JoinMeetingNotificationCodeDM.MeetingSet:
                    // Turning off backdrop clicks keeps the dialog from closing when the user
                    // clicks outside it.
                    dialog.Show<JoinMeetingDialog>(string.Empty, new DialogOptions() { BackdropClick = false });
                    break;

                case JoinMeetingNotificationCodeDM.MeetingNotFound:
                    snackbar.Add(Strings.MeetingNotFound, Severity.Error, config =>
                    {
                        // This changes the snackbar service's shared Configuration, not just this
                        // message's options, so later snackbars also show at top center and
                        // persist across navigation.
                        snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
                        snackbar.Configuration.ClearAfterNavigation = false;
                        config.HideTransitionDuration = 3;
                        config.HideIcon = true;
                    });
                    break;

                case JoinMeetingNotificationCodeDM.MeetingInviteOnly:
                    snackbar.Add(Strings.JoinMeetingNotPermitted, Severity.Error, config =>
                    {
                        snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
                        snackbar.Configuration.ClearAfterNavigation = false;
                        config.HideTransitionDuration = 3;
                        config.HideIcon = true;
                    });
                    break;
            }
        }
    }
}
