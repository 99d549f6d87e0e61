/*
 * Renders the side panel that lists call or meeting participants by building the render tree in
 * code. BuildRenderTree stacks a header, a scrolling collection of participant rows, and then
 * either meeting actions (copy link, invite) or call actions (add participant), depending on
 * viewModel.IsMeeting. A participant selector drawer sits beside that stack, and its open state
 * lives in _meetingParticipantSelectorDrawerOpen. Each row shows an annotation color, an avatar or
 * initials, a name and a Guest/Me label, plus spotlight, camera and mute controls for connected
 * participants. The drawer flag is raised only after the create/update meeting view model is
 * loaded with the current meeting. It is cleared by the drawer's callback or by that view model's
 * UpdatedSuccessfully notification, which is subscribed in OnInitialized and removed in Dispose.
 */
using System;
using System.Drawing;
using Microsoft.Extensions.Logging;
using Selrodex.UnifiedClient.SharedUI.Components.Call.Settings;
using Selrodex.UnifiedClient.SharedUI.Components.Meetings;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.Utility.Extensions;
using Microsoft.AspNetCore.Components.Authorization;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Shared
{
    /// <summary>
    /// Implements IDisposable so the NotificationRaised subscription made in OnInitialized can be
    /// undone when the component is torn down.
    /// </summary>
    public class ParticipantsList : NowComponent, IDisposable
    {
        /// <summary>
        /// SVG markup strings handed to the Icon parameter of MudBlazor components. The spotlight
        /// and video constants come in on/off pairs, chosen per participant from IsSpotlighted and
        /// HasVideo.
        /// </summary>
        private const string CloseIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>";
        private const string AnnotationIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M4.59 6.89c.7-.71 1.4-1.35 1.71-1.22.5.2 0 1.03-.3 1.52-.25.42-2.86 3.89-2.86 6.31 0 1.28.48 2.34 1.34 2.98.75.56 1.74.73 2.64.46 1.07-.31 1.95-1.4 3.06-2.77 1.21-1.49 2.83-3.44 4.08-3.44 1.63 0 1.65 1.01 1.76 1.79-3.78.64-5.38 3.67-5.38 5.37 0 1.7 1.44 3.09 3.21 3.09 1.630 0 4.29-1.33 4.69-6.1H21v-2.5h-2.47c-.15-1.65-1.09-4.2-4.030-4.2-2.25 0-4.18 1.91-4.94 2.84-.58.73-2.06 2.48-2.29 2.72-.25.3-.68.84-1.11.84-.45 0-.72-.83-.36-1.92.35-1.09 1.4-2.86 1.85-3.52.78-1.14 1.3-1.92 1.3-3.28C8.95 3.69 7.31 3 6.44 3 5.12 3 3.97 4 3.72 4.25c-.36.36-.66.66-.88.93l1.75 1.71zm9.29 11.66c-.31 0-.74-.26-.74-.72 0-.6.73-2.2 2.87-2.76-.3 2.69-1.43 3.48-2.13 3.48z\"/>";
        private const string SpotlightOnIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M16,9V4l1,0c0.55,0,1-0.45,1-1v0c0-0.55-0.45-1-1-1H7C6.45,2,6,2.45,6,3v0 c0,0.55,0.45,1,1,1l1,0v5c0,1.66-1.34,3-3,3h0v2h5.97v7l1,1l1-1v-7H19v-2h0C17.34,12,16,10.66,16,9z\" fill-rule=\"evenodd\"/></g>";
        private const string SpotlightOffIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M14,4v5c0,1.12,0.37,2.16,1,3H9c0.65-0.86,1-1.9,1-3V4H14 M17,2H7C6.45,2,6,2.45,6,3c0,0.55,0.45,1,1,1c0,0,0,0,0,0l1,0v5 c0,1.66-1.34,3-3,3v2h5.97v7l1,1l1-1v-7H19v-2c0,0,0,0,0,0c-1.66,0-3-1.34-3-3V4l1,0c0,0,0,0,0,0c0.55,0,1-0.45,1-1 C18,2.45,17.55,2,17,2L17,2z\"/></g>";
        private const string VideoOnIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 10.5V7c0-.55-.45-1-1-1H4c-.55 0-1 .45-1 1v10c0 .55.45 1 1 1h12c.55 0 1-.45 1-1v-3.5l4 4v-11l-4 4z\"/>";
        private const string VideoOffIcon = "<path d=\"M0 0h24v24H0zm0 0h24v24H0z\" fill=\"none\"/><path d=\"M21 6.5l-4 4V7c0-.55-.45-1-1-1H9.82L21 17.18V6.5zM3.27 2L2 3.27 4.73 6H4c-.55 0-1 .45-1 1v10c0 .55.45 1 1 1h12c.21 0 .39-.08.54-.18L19.73 21 21 19.73 3.27 2z\"/>";

        /// <summary>
        /// Bound to the selector drawer's DrawerOpen. It is set to true only after the meeting view
        /// model finishes loading the existing meeting. It returns to false when the drawer reports
        /// a value change or a successful meeting update arrives.
        /// </summary>
        private bool _meetingParticipantSelectorDrawerOpen = false;

        /// <summary>
        /// Sequence numbers are unique across this method and its helpers, because Blazor diffs
        /// render trees by sequence. Reusing a number for a different element would make updates
        /// patch the wrong frame.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddAttribute(1, "StretchItems", StretchItems.Middle);
            builder.AddAttribute(2, "Style", "height:100%;");
            builder.AddAttribute(3, "Spacing", 1);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
            {
                RenderHeader(content);
                RenderParticipantCollection(content);
                // Exactly one action bar is rendered below the list: the meeting bar when the view
                // model reports a meeting, the call bar otherwise.
                if (viewModel.IsMeeting)
                {
                    RenderMeetingActions(content);
                }
                else
                {
                    RenderCallActions(content);
                }
            }));
            builder.CloseComponent();

            // The drawer is always part of the tree as a sibling of the main stack. Only the
            // DrawerOpen value decides whether it shows, so toggling the flag and re-rendering is
            // enough to open or close it.
            builder.OpenComponent<MeetingParticipantSelectorDrawer>(127);
            builder.AddAttribute(128, "DrawerOpen", _meetingParticipantSelectorDrawerOpen);
            // The callback ignores whatever value the drawer reports and just closes. Blazor
            // re-renders this component after an EventCallback runs, so the false value flows back
            // into DrawerOpen.
            builder.AddAttribute(129, "CurrentDrawerValueChanged", EventCallback.Factory.Create(this, () =>
            {
                _meetingParticipantSelectorDrawerOpen = false;
            }));
            builder.AddAttribute(130, "UpdateMeetingOnConfirm", true);
            builder.CloseComponent();
        }

        /// <summary>
        /// Header row: the close button, the title, then a spacer that pushes the mute-all item to
        /// the far end of the row.
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(5);
            builder.AddAttribute(6, "Row", true);
            builder.AddAttribute(7, "AlignItems", AlignItems.Center);
            builder.AddAttribute(8, "Spacing", 2);
            builder.AddAttribute(9, "Class", "my-2 mr-2");
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudIconButton>(11);
                header.AddAttribute(12, "Icon", CloseIcon);
                header.AddAttribute(13, "Class", "ml-1");
                header.AddAttribute(14, "Color", MudBlazor.Color.Dark);
                // Closing depends on layout; see OnCloseButtonClicked for which drawer is closed.
                header.AddAttribute(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseButtonClicked));
                header.CloseComponent();

                header.OpenComponent<MudText>(17);
                header.AddAttribute(18, "Typo", Typo.h6);
                header.AddAttribute(19, "ChildContent", (RenderFragment)(title => title.AddContent(20, Resources.Strings.Participants)));
                header.CloseComponent();

                header.OpenComponent<MudSpacer>(22);
                header.CloseComponent();

                header.OpenComponent<MuteAllListItem>(24);
                header.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The collection is fed the view model's ParticipantList and scrolls on its own through
        /// overflow-auto. The surrounding stack stretches its middle item, so the list takes the
        /// space left between the header and the actions.
        /// </summary>
        private void RenderParticipantCollection(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Collection<ParticipantInfo>>(26);
            builder.AddAttribute(27, "Items", viewModel.ParticipantList);
            builder.AddAttribute(28, "Spacing", 2);
            builder.AddAttribute(29, "Class", "overflow-auto");
            // The template maps each ParticipantInfo to a fragment that calls RenderParticipant
            // with that item's builder. Every row therefore captures its own participant for the
            // click handlers below.
            builder.AddAttribute(30, "ItemTemplate", (RenderFragment<ParticipantInfo>)(participant => row => RenderParticipant(row, participant)));
            builder.CloseComponent();
        }

        private void RenderParticipant(RenderTreeBuilder builder, ParticipantInfo participant)
        {
            builder.OpenComponent<MudStack>(31);
            // The row's DOM id is the participant's AcsUserId, the same key the spotlight, camera
            // and mute controls send to the view model.
            builder.AddAttribute(32, "id", participant.AcsUserId);
            builder.AddAttribute(33, "AlignItems", AlignItems.Center);
            builder.AddAttribute(34, "Row", true);
            builder.AddAttribute(35, "Spacing", 1);
            builder.AddAttribute(36, "Class", "mx-2");
            builder.AddAttribute(37, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<MudIcon>(38);
                row.AddAttribute(39, "id", BuildId("annotationicon"));
                row.AddAttribute(40, "Size", MudBlazor.Size.Small);
                row.AddAttribute(41, "Class", "m-1");
                // A participant without an annotation color still gets the icon, but drawn fully
                // transparent (see GetAnnotationColor), so row layouts stay aligned.
                row.AddAttribute(42, "Style", GetAnnotationColor(participant));
                row.AddAttribute(43, "Icon", AnnotationIcon);
                row.CloseComponent();

                row.OpenComponent<MudAvatar>(45);
                row.AddAttribute(46, "id", BuildId("avatar"));
                row.AddAttribute(47, "Color", MudBlazor.Color.Default);
                row.AddAttribute(48, "ChildContent", (RenderFragment)(avatar =>
                {
                    // A non-empty ProfilePicture is shown as an image. A null or empty one falls
                    // back to initials computed from DisplayName.
                    if (!string.IsNullOrEmpty(participant.ProfilePicture))
                    {
                        avatar.OpenComponent<MudImage>(49);
                        avatar.AddAttribute(50, "Src", participant.ProfilePicture);
                        avatar.CloseComponent();
                    }
                    else
                    {
                        avatar.AddContent(51, StringUtility.Initials(participant.DisplayName));
                    }
                }));
                row.CloseComponent();

                row.OpenComponent<MudStack>(53);
                row.AddAttribute(54, "Spacing", 0);
                row.AddAttribute(55, "Class", "flex-grow-1 text-truncate ml-1");
                row.AddAttribute(56, "ChildContent", (RenderFragment)(texts =>
                {
                    texts.OpenComponent<MudText>(57);
                    texts.AddAttribute(58, "id", BuildId("name"));
                    texts.AddAttribute(59, "Class", "text-truncate");
                    texts.AddAttribute(60, "Typo", Typo.subtitle2);
                    texts.AddAttribute(61, "ChildContent", (RenderFragment)(name => name.AddContent(62, participant.DisplayName)));
                    texts.CloseComponent();

                    texts.OpenComponent<MudText>(64);
                    texts.AddAttribute(65, "Class", "text-truncate");
                    texts.AddAttribute(66, "Typo", Typo.body2);
                    texts.AddAttribute(67, "ChildContent", (RenderFragment)(secondary => secondary.AddContent(68, GetSecondaryText(participant))));
                    texts.CloseComponent();
                }));
                row.CloseComponent();

                // Controls only make sense for a participant who is in the call. Any other state
                // shows a Buffering indicator in the place where the controls would be.
                if (participant.State == ParticipantState.Connected)
                {
                    RenderParticipantControls(row, participant);
                }
                else
                {
                    row.OpenComponent<Buffering>(90);
                    row.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits three controls in a fixed order: spotlight, camera, mute. Each control's enabled
        /// state is tied to the view model command it would trigger.
        /// </summary>
        private void RenderParticipantControls(RenderTreeBuilder builder, ParticipantInfo participant)
        {
            builder.OpenComponent<MudIconButton>(69);
            builder.AddAttribute(70, "id", BuildId("spotlighticon"));
            builder.AddAttribute(71, "Size", MudBlazor.Size.Small);
            builder.AddAttribute(72, "Color", participant.IsSpotlighted ? MudBlazor.Color.Primary : MudBlazor.Color.Surface);
            builder.AddAttribute(73, "Icon", participant.IsSpotlighted ? SpotlightOnIcon : SpotlightOffIcon);
            // The button is disabled whenever the spotlight command refuses this user id. The
            // click handler below therefore runs only when the command can execute.
            builder.AddAttribute(74, "Disabled", !viewModel.ToggleSpotlightCommand.CanExecute(participant.AcsUserId));
            builder.AddAttribute(75, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                viewModel.ToggleSpotlightCommand.Execute(participant.AcsUserId);
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudIconButton>(77);
            builder.AddAttribute(78, "id", BuildId("videoicon"));
            builder.AddAttribute(79, "Size", MudBlazor.Size.Small);
            builder.AddAttribute(80, "Style", "margin:6px");
            builder.AddAttribute(81, "Color", MudBlazor.Color.Surface);
            builder.AddAttribute(82, "Icon", participant.HasVideo ? VideoOnIcon : VideoOffIcon);
            // GetCameraButtonDisabled checks the same command that ToggleCamera would run for this
            // participant's local/remote and video state.
            builder.AddAttribute(83, "Disabled", GetCameraButtonDisabled(participant));
            builder.AddAttribute(84, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                ToggleCamera(participant);
            }));
            builder.CloseComponent();

            // Muting is delegated to MuteControlButton, which receives the id together with the
            // participant's current muted and local flags.
            builder.OpenComponent<MuteControlButton>(86);
            builder.AddAttribute(87, "ParticipantId", participant.AcsUserId);
            builder.AddAttribute(88, "IsMuted", participant.IsMuted);
            builder.AddAttribute(89, "IsLocal", participant.IsLocal);
            builder.CloseComponent();
        }

        /// <summary>
        /// Wrapped in AuthorizeView with role USER and no NotAuthorized content, so users without
        /// that role see no meeting actions at all.
        /// </summary>
        private void RenderMeetingActions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(91);
            builder.AddAttribute(92, "Roles", "USER");
            builder.AddAttribute(93, "Authorized", (RenderFragment<AuthenticationState>)(context => authorized =>
            {
                authorized.OpenComponent<MudStack>(94);
                authorized.AddAttribute(95, "Row", true);
                authorized.AddAttribute(96, "Justify", Justify.FlexEnd);
                authorized.AddAttribute(97, "Class", "m-2");
                authorized.AddAttribute(98, "ChildContent", (RenderFragment)(actions =>
                {
                    actions.OpenComponent<CopyIconButton>(99);
                    actions.AddAttribute(100, "Text", viewModel.MeetingUrl);
                    actions.AddAttribute(101, "ActionText", Resources.Strings.CopyLink);
                    actions.AddAttribute(102, "CopiedText", Resources.Strings.LinkCopied);
                    actions.AddAttribute(103, "FullButton", true);
                    actions.CloseComponent();

                    // The copy-link button is always shown to authorized users. Invite appears
                    // only when the view model allows sharing the meeting invite.
                    if (viewModel.CanShareMeetingInvite)
                    {
                        actions.OpenComponent<MudButton>(104);
                        actions.AddAttribute(105, "id", BuildId("inviteBtn"));
                        actions.AddAttribute(106, "Variant", Variant.Filled);
                        actions.AddAttribute(107, "Color", MudBlazor.Color.Primary);
                        actions.AddAttribute(108, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenMeetingParticipantSelectorDrawerAsync));
                        actions.AddAttribute(109, "ChildContent", (RenderFragment)(label => label.AddContent(110, Resources.Strings.Invite)));
                        actions.CloseComponent();
                    }
                }));
                authorized.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Same role gate as the meeting actions. Here the single button opens the contacts drawer
        /// through the drawer manager.
        /// </summary>
        private void RenderCallActions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(111);
            builder.AddAttribute(112, "Roles", "USER");
            builder.AddAttribute(113, "Authorized", (RenderFragment<AuthenticationState>)(context => authorized =>
            {
                authorized.OpenComponent<MudStack>(114);
                authorized.AddAttribute(115, "Row", true);
                authorized.AddAttribute(116, "Justify", Justify.FlexEnd);
                authorized.AddAttribute(117, "Class", "m-2");
                authorized.AddAttribute(118, "ChildContent", (RenderFragment)(actions =>
                {
                    actions.OpenComponent<MudButton>(119);
                    actions.AddAttribute(120, "id", BuildId("addParticipantBtn"));
                    actions.AddAttribute(121, "Variant", Variant.Filled);
                    actions.AddAttribute(122, "Color", MudBlazor.Color.Primary);
                    actions.AddAttribute(123, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        drawerManager.OpenContactsDrawer(true, true);
                    }));
                    actions.AddAttribute(124, "ChildContent", (RenderFragment)(label => label.AddContent(125, Resources.Strings.AddParticipant)));
                    actions.CloseComponent();
                }));
                authorized.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Sets up the base component's tracking, binding context and breakpoint processing. It
        /// then subscribes to meeting notifications, which Dispose later removes with the same
        /// handler reference.
        /// </summary>
        protected override void OnInitialized()
        {
            InitializeTracking("call", new[] { "participantslist" });
            SetBindingContext(viewModel);
            StartProcessingBreakpointChanges(null);
            createMeetingViewModel.NotificationRaised += OnNotificationRaised;
        }
        
        /// <summary>
        /// Removes the handler before the base disposal. If the injected meeting view model
        /// outlived this component, it would otherwise keep calling StateHasChanged on a disposed
        /// component.
        /// </summary>
        public void Dispose()
        {
            createMeetingViewModel.NotificationRaised -= OnNotificationRaised;
            base.Dispose();
        }

        /// <summary>
        /// Guest takes precedence over local: a guest who is also local shows "Guest". A
        /// participant that is neither gets an empty string, leaving the second line blank.
        /// </summary>
        private string GetSecondaryText(ParticipantInfo pi)
        {
            var secondaryText = string.Empty;
            if (pi.IsGuest)
            {
                secondaryText = "Guest";
            }
            else if (pi.IsLocal)
            {
                secondaryText = "Me";
            }

            return secondaryText;
        }

        private string GetAnnotationColor(ParticipantInfo pi)
        {
            // Color.Empty becomes "#00000000", which is fully transparent. Any other color goes
            // through ColorTranslator.ToHtml; for example, Color.FromArgb(255, 0, 0) yields
            // "#FF0000", giving the style "color:#FF0000;".
            string color = pi.AnnotationColor == System.Drawing.Color.Empty ? "#00000000" : ColorTranslator.ToHtml(pi.AnnotationColor);
            return $"color:{color};";
        }

        /// <summary>
        /// On mobile the list lives in its own participants drawer. Otherwise it sits in the
        /// persistent drawer, so each layout closes a different drawer.
        /// </summary>
        private void OnCloseButtonClicked()
        {
            if (LayoutViewModel.IsMobile)
            {
                drawerManager.CloseParticipantsListDrawer();
            }
            else
            {
                drawerManager.ClosePersistentDrawer();
            }
        }

        /// <summary>
        /// Does nothing when there is no current meeting. Otherwise it awaits loading the meeting
        /// into the create/update view model before raising the flag, so the drawer opens on loaded
        /// data. The EventCallback re-renders once the task completes.
        /// </summary>
        private async Task OpenMeetingParticipantSelectorDrawerAsync()
        {
            if (viewModel.Meeting != null)
            {
                await createMeetingViewModel.InitializeWithExistingMeetingAsync(viewModel.Meeting);
                _meetingParticipantSelectorDrawerOpen = true;
            }
        }

        /// <summary>
        /// Only UpdatedSuccessfully closes the drawer; every other code is ignored. StateHasChanged
        /// is called explicitly because this is a plain .NET event, and it does not trigger a
        /// re-render the way an EventCallback does.
        /// </summary>
        private void OnNotificationRaised(NotificationArgs<MeetingNotificationCodeDM, object> notification)
        {
            if (notification.Code == MeetingNotificationCodeDM.UpdatedSuccessfully)
            {
                _meetingParticipantSelectorDrawerOpen = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// The local participant uses the parameterless local camera commands. A remote participant
        /// uses the remote commands keyed by AcsUserId. In both cases HasVideo picks disable versus
        /// enable; for example, a remote participant with video runs
        /// DisableRemoteParticipantCameraCommand for that id.
        /// </summary>
        private void ToggleCamera(ParticipantInfo participantInfo)
        {
            if (participantInfo.IsLocal)
            {
                if (participantInfo.HasVideo)
                {
                    viewModel.DisableCameraCommand.Execute(null);
                }
                else
                {
                    viewModel.EnableCameraCommand.Execute(null);
                }
            }
            else
            {
                if (participantInfo.HasVideo)
                {
                    viewModel.DisableRemoteParticipantCameraCommand.Execute(participantInfo.AcsUserId);
                }
                else
                {
                    viewModel.EnableRemoteParticipantCameraCommand.Execute(participantInfo.AcsUserId);
                }
            }
        }
        /// <summary>
        /// Mirrors ToggleCamera branch for branch and returns the negated CanExecute of the command
        /// a click would run. This keeps the button's disabled state matching exactly what the
        /// click is allowed to do.
        /// </summary>
        private bool GetCameraButtonDisabled(ParticipantInfo participantInfo)
        {
            if (participantInfo.IsLocal)
            {
                if (participantInfo.HasVideo)
                {
                    return !viewModel.DisableCameraCommand.CanExecute(null);
                }
                else
                {
                    return !viewModel.EnableCameraCommand.CanExecute(null);
                }
            }
            else
            {
                if (participantInfo.HasVideo)
                {
                    return !viewModel.DisableRemoteParticipantCameraCommand.CanExecute(participantInfo.AcsUserId);
                }
                else
                {
                    return !viewModel.EnableRemoteParticipantCameraCommand.CanExecute(participantInfo.AcsUserId);
                }
            }
        }

        /// <summary>
        /// Services injected by Blazor; they are available from OnInitialized onward and used by
        /// the render and event methods above.
        /// </summary>
        [Inject] private IDrawerManager drawerManager { get; set; }
        [Inject] private ICreateOrUpdateMeetingViewModel createMeetingViewModel { get; set; }
        [Inject] private IParticipantsListViewModel viewModel { get; set; }
    }
}
