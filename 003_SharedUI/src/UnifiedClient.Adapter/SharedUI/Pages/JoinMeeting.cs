/*
 * Serves as a landing route for joining a meeting and sets only the browser title. After the first
 * render it either passes the MeetingId query value to the view model's SetMeetingCommand or sends
 * the user home. While the page is alive it listens to the view model's notifications. It also
 * returns home when a join fails because the viewer was disconnected or the meeting is full.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Selrodex.UnifiedClient.WhiteLabelling;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Linq;

namespace Selrodex.UnifiedClient.SharedUI.Pages
{
	[Authorize]
	[Layout(typeof(Layouts.DefaultLayout))]
	[Route("/join")]
	public class JoinMeeting : NowComponent, IDisposable
	{
		[Inject]
		IJoinMeetingViewModel viewModel { get; set; } = null!;

		[Inject]
		NavigationManager navigationManager { get; set; } = null!;

		/// <summary>
		/// Filled from the query string, for example /join?MeetingId=abc gives abc.
		/// </summary>
		[Parameter]
		[SupplyParameterFromQuery]
		public string? MeetingId {  get; set; }

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<PageTitle>(0);
			builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
			{
				titleBuilder.AddContent(2, WhiteLabelling.WhiteLabelling.AppName);
				titleBuilder.AddContent(3, " - ");
				titleBuilder.AddContent(4, Strings.Join);
			}));
			builder.CloseComponent();
		}

		protected override void OnInitialized()
		{
			InitializeTracking("pages", new[] { "joinMeeting" });

			// Paired with the removal in Dispose. Without that removal, the view model would keep
			// a reference to this page and call it after disposal.
			viewModel.NotificationRaised += HandleJoinMeetingNotification;
		}

		protected override void OnAfterRender(bool firstRender)
		{
			if (firstRender)
			{
				// Runs through InvokeAsync on the renderer's context, and only on the first
				// render, so the command fires once per page instance.
				InvokeAsync(ShowJoinMeetingDialog);
			}
		}

		public void Dispose()
		{
			viewModel.NotificationRaised -= HandleJoinMeetingNotification;
			base.Dispose();
		}

		private async void ShowJoinMeetingDialog()
		{
			// A missing, empty or whitespace id leaves nothing to join, so the user is sent to the
			// root route.
			if (!string.IsNullOrWhiteSpace(MeetingId))
			{
				await viewModel.SetMeetingCommand.ExecuteAsync(new SetMeetingParameters(MeetingId, null));
			}
			else
			{
				// Navigates client-side, without forcing a reload and without replacing the
				// current history entry.
				navigationManager.NavigateTo("/", false, false);
			}
		}

		private void HandleJoinMeetingNotification(NotificationArgs<JoinMeetingNotificationCodeDM, object?> notification)
		{
			// Any other notification code is ignored here.
			if(notification.Code == JoinMeetingNotificationCodeDM.ViewerWasDisconnectedWhileAttemptingToJoin ||
				notification.Code == JoinMeetingNotificationCodeDM.JoinAttemptFailedBecauseMeetingIsFull)
			{
				navigationManager.NavigateTo("/", false, false);
			}
		}
	}
}
