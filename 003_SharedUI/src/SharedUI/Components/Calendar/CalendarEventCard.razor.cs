/*
 * Shows one calendar event as a home-screen card. The header holds the title, the time range, an
 * optional edit/cancel menu and a join button. Below it are an optional expandable body and a
 * footer with a collection chip and participant avatars. The component passes its Event parameter
 * to an injected calendar event view model at initialization, and again whenever a different
 * object arrives. While rendering, it reads the meeting, collection id and user email back from
 * that view model. Clicks go to the join-meeting view model, the drawer manager or the view
 * model's cancel command. Cancel outcomes come back through NotificationRaised, which is
 * subscribed in OnInitialized, removed in Dispose and shown as snackbars.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.HomeScreen;
using Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.SharedUI.Components.Calendar;

public class CalendarEventCard : NowComponent, IDisposable
{
    /// <summary>
    /// Defaults to a fresh empty instance, so the render methods read members of an object rather
    /// than a null reference when no value has been supplied yet.
    /// </summary>
    [Parameter, EditorRequired]
    public CalendarEventDM Event { get; set; } = new();

    /// <summary>
    /// When false, RenderDescription returns early and the body is not emitted at all, unlike the
    /// style-based hiding used elsewhere.
    /// </summary>
    [Parameter]
    public bool ShowDescription { get; set; } = true;

    /// <summary>
    /// Used only as the third argument to DateTimeUtils.GetDateTimeFromStartToEnd when building the
    /// header subtitle.
    /// </summary>
    [Parameter]
    public bool ShowOnHomeScreen { get; set; }

    [Parameter]
    public bool IsMobile { get; set; }
    /// <summary>
    /// Forwarded unchanged to HomeScreenCard; 295 applies when the parent passes nothing.
    /// </summary>
    [Parameter]
    public int CardWidth { get; set; } = 295;

    protected override void OnInitialized()
    {
        InitializeTracking("calendar", "eventCard");
        SetBindingContext(viewModel);
        // The view model gets the initial Event here; OnParametersSet keeps it in sync afterwards.
        viewModel.Event = Event;
        // Paired with the unsubscription in Dispose; without it, the view model would keep calling
        // into this card after it is gone.
        viewModel.NotificationRaised += OnNotificationRaised;
    }

    /// <summary>
    /// Starts null, so the first OnParametersSet always assigns Event again, even though
    /// OnInitialized already did.
    /// </summary>
    private CalendarEventDM? _lastEvent;

    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        // Compares references, not contents: a parent that mutates the same event object does not
        // trigger a reassignment, only a new object does.
        if (!ReferenceEquals(_lastEvent, Event))
        {
            _lastEvent = Event;
            viewModel.Event = Event;
        }
    }

    public void Dispose()
    {
        base.Dispose();

        viewModel.NotificationRaised -= OnNotificationRaised;
    }

    /// <summary>
    /// Sequence numbers are fixed constants per call site and unique across the helper methods (0
    /// to 88). Blazor's diffing relies on them staying stable between renders, so any new frame
    /// needs a new literal number rather than a computed one.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<HomeScreenCard>(0);
        builder.AddComponentParameter(1, "IsMobile", IsMobile);
        builder.AddComponentParameter(2, "CardWidth", CardWidth);
        // The card content is a full-height stack holding header, description and footer in that
        // order; the height lets the footer spacer push the grid to the bottom.
        builder.AddAttribute(3, "CardContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudStack>(4);
            card.AddComponentParameter(5, "Style", "height: 100%;");
            card.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
            {
                RenderHeader(content);
                RenderDescription(content);
                RenderFooter(content);
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(7);
        builder.AddComponentParameter(8, "Row", true);
        builder.AddComponentParameter(9, "AlignItems", AlignItems.Start);
        builder.AddComponentParameter(10, "Justify", Justify.SpaceBetween);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<HomeScreenCardTitle>(12);
            header.AddComponentParameter(13, "Title", Event.Subject);
            // The subtitle is the start-to-end text produced from Event.Start and Event.End, with
            // ShowOnHomeScreen selecting the formatting variant.
            header.AddComponentParameter(14, "SubTitle", DateTimeUtils.GetDateTimeFromStartToEnd(Event.Start, Event.End, ShowOnHomeScreen));
            header.CloseComponent();
            // Whitespace markup mirrors the spacing between elements in the Razor source and has
            // no layout role beyond that.
            header.AddMarkupContent(15, "\r\n                ");
            header.OpenComponent<MudStack>(16);
            header.AddComponentParameter(17, "Row", true);
            header.AddComponentParameter(18, "AlignItems", AlignItems.Center);
            header.AddAttribute(19, "ChildContent", (RenderFragment)(actions =>
            {
                // Reads viewModel.Event, which holds the same reference as Event after syncing.
                // Recurring events never get the menu, and non-recurring ones can still have it
                // hidden by MoreMenuStyle.
                if (!viewModel.Event.Recurring)
                {
                    actions.OpenComponent<MudMenu>(20);
                    actions.AddComponentParameter(21, "Style", MoreMenuStyle);
                    actions.AddComponentParameter(22, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 10c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm12 0c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm-6 0c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"/>");
                    actions.AddComponentParameter(23, "AnchorOrigin", Origin.TopRight);
                    actions.AddComponentParameter(24, "TransformOrigin", Origin.BottomRight);
                    actions.AddAttribute(25, "ChildContent", (RenderFragment)(menu =>
                    {
                        menu.OpenComponent<MudMenuItem>(26);
                        menu.AddComponentParameter(27, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
                        menu.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnEditClick));
                        menu.AddAttribute(29, "ChildContent", (RenderFragment)(item => item.AddContent(30, Strings.EditMeeting)));
                        menu.CloseComponent();
                        menu.AddMarkupContent(31, "\r\n                            ");
                        menu.OpenComponent<MudMenuItem>(32);
                        menu.AddComponentParameter(33, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>");
                        menu.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClickAsync));
                        menu.AddAttribute(35, "ChildContent", (RenderFragment)(item => item.AddContent(36, Strings.CancelMeeting)));
                        menu.CloseComponent();
                    }));
                    actions.CloseComponent();
                }
                actions.OpenComponent<MudButton>(37);
                // JoinStyle hides the button for non-meetings, but it is still rendered and wired
                // to JoinMeetingAsync.
                actions.AddComponentParameter(38, "Style", JoinStyle);
                actions.AddComponentParameter(39, "Variant", Variant.Outlined);
                actions.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, JoinMeetingAsync));
                // Disabled while the join view model reports busy, so a click cannot start a
                // second join while one is running.
                actions.AddComponentParameter(41, "Disabled", ((IViewModelBase)joinMeetingViewModel).IsBusy);
                actions.AddAttribute(42, "ChildContent", (RenderFragment)(button => button.AddContent(43, Strings.Join)));
                actions.CloseComponent();
            }));
            header.CloseComponent();
        }));
        builder.CloseComponent();
    }

    void RenderDescription(RenderTreeBuilder builder)
    {
        if (!ShowDescription)
            return;

        builder.OpenComponent<ExpandableText>(44);
        builder.AddComponentParameter(45, "Text", Event.Body);
        // Body text collapses to two lines until expanded.
        builder.AddComponentParameter(46, "NumCollapsedLines", 2);
        // BodyStyle hides the component when the body is null or empty.
        builder.AddComponentParameter(47, "Style", BodyStyle);
        builder.CloseComponent();
    }

    void RenderFooter(RenderTreeBuilder builder)
    {
        // The spacer takes the free vertical space in the full-height stack, keeping the footer
        // grid at the card's bottom.
        builder.OpenComponent<MudSpacer>(48);
        builder.CloseComponent();
        builder.AddMarkupContent(49, "\r\n            ");
        builder.OpenComponent<MudGrid>(50);
        // MeetingStyle hides the whole footer for non-meetings, using !important so it overrides
        // the grid's own display rule.
        builder.AddComponentParameter(51, "Style", MeetingStyle);
        builder.AddAttribute(52, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(53);
            // The two columns always sum to 12: 7 and 5 when IsTeamsMeeting is true, leaving room
            // for the extra image, otherwise 8 and 4.
            grid.AddComponentParameter(54, "xs", IsTeamsMeeting ? 7 : 8);
            grid.AddAttribute(55, "ChildContent", (RenderFragment)(collection =>
            {
                // The add chip appears only when there is no collection id and the meeting is
                // absent or not private. With an empty id and a private meeting, the else branch
                // still renders KnowledgeCollectionChip, passing that empty id.
                if (string.IsNullOrEmpty(viewModel.CollectionId) && (viewModel.Meeting == null || !viewModel.Meeting.Private))
                {
                    collection.OpenComponent<MudChip<string>>(56);
                    collection.AddComponentParameter(57, "Variant", Variant.Outlined);
                    collection.AddComponentParameter(58, "Color", Color.Info);
                    collection.AddComponentParameter(59, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddToCollection));
                    collection.AddAttribute(60, "ChildContent", (RenderFragment)(chip =>
                    {
                        chip.OpenComponent<MudIcon>(61);
                        chip.AddComponentParameter(62, "Icon", "<rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M21,7h-2v2h-2V7h-2V5h2V3h2v2h2V7z M19,21l-7-3l-7,3V5c0-1.1,0.9-2,2-2l7,0c-0.63,0.84-1,1.87-1,3c0,2.76,2.24,5,5,5 c0.34,0,0.68-0.03,1-0.1V21z\"/>");
                        chip.AddComponentParameter(63, "Size", Size.Small);
                        chip.CloseComponent();
                        chip.AddMarkupContent(64, "\r\n                            ");
                        chip.OpenComponent<MudText>(65);
                        chip.AddComponentParameter(66, "Class", "pl-1");
                        chip.AddComponentParameter(67, "Typo", Typo.body2);
                        chip.AddAttribute(68, "ChildContent", (RenderFragment)(text => text.AddContent(69, Strings.Add)));
                        chip.CloseComponent();
                    }));
                    collection.CloseComponent();
                }
                else
                {
                    collection.OpenComponent<KnowledgeCollectionChip>(70);
                    collection.AddComponentParameter(71, "ExistingCollectionId", viewModel.CollectionId);
                    collection.CloseComponent();
                }
            }));
            grid.CloseComponent();
            grid.AddMarkupContent(72, "\r\n                ");
            grid.OpenComponent<MudItem>(73);
            grid.AddComponentParameter(74, "xs", IsTeamsMeeting ? 5 : 4);
            grid.AddAttribute(75, "ChildContent", (RenderFragment)(people =>
            {
                people.OpenComponent<MudStack>(76);
                people.AddComponentParameter(77, "Row", true);
                people.AddComponentParameter(78, "AlignItems", AlignItems.Center);
                people.AddComponentParameter(79, "Justify", Justify.FlexEnd);
                people.AddAttribute(80, "ChildContent", (RenderFragment)(avatars =>
                {
                    if (IsTeamsMeeting)
                    {
                        avatars.OpenComponent<MudImage>(81);
                        // Static asset path served from the shared UI library's _content folder.
                        avatars.AddComponentParameter(82, "Src", "_content/Selrodex.UnifiedClient.SharedUI/images/MicrosoftTeams.png");
                        avatars.AddComponentParameter(83, "Width", 30);
                        avatars.CloseComponent();
                    }
                    if (Event.AvatarParticipant != null)
                    {
                        avatars.OpenComponent<NOWAvatar>(84);
                        avatars.AddComponentParameter(85, "CalendarPerson", Event.AvatarParticipant);
                        // Counts the other participants beyond the avatar person and the current
                        // user; see ParticipantCount.
                        avatars.AddComponentParameter(86, "AdditionalUsersCount", ParticipantCount);
                        avatars.AddComponentParameter(87, "AvatarColor", Color.Primary);
                        avatars.AddComponentParameter(88, "Placeholder", Event.AvatarParticipant.Name);
                        avatars.CloseComponent();
                    }
                }));
                people.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    string JoinStyle
    {
        get
        {
            // The colour rules always apply, and the display:none suffix is appended only when the
            // event is not a meeting.
            return "background-color:transparent;border-color:var(--mud-palette-info-darken);color:var(--mud-palette-info-darken);" +
                (Event.IsMeeting ? "" : "display:none;");
        }
    }

    string BodyStyle
    {
        get
        {
            if (!String.IsNullOrEmpty(Event.Body))
                return "";

            return "display: none;";
        }
    }

    string MeetingStyle
    {
        get
        {
            if (!Event.IsMeeting)
            {
                return "display:none !important;";
            }
            return "";
        }
    }

    string MoreMenuStyle
    {
        get
        {
            // Shows the menu only for a meeting that is not a Teams event, whose view-model
            // meeting has an Id, and whose organizer email equals the user's email ignoring case
            // (for example, addresses that differ only in capitals still match). Every other case
            // returns display:none.
            if (!Event.IsMeeting || Event.IsTeamsEvent || 
                (String.IsNullOrEmpty(viewModel.Meeting?.Id) || !Event.Organizer.Email.Equals(viewModel.UserEmail, StringComparison.OrdinalIgnoreCase)))
            {
                return "display:none;";
            }
            return "";
        }
    }

    bool IsTeamsMeeting
    {
        get
        {
            // True only when both flags hold; drives the column split and the extra image.
            return Event.IsMeeting && Event.IsTeamsEvent;
        }
    }

    [Inject]
    NavigationManager navMan { get; set; } = null!;

    [Inject]
    IDialogService Dialog { get; set; } = null!;

    [Inject]
    ISnackbar Snackbar { get; set; } = null!;

    [Inject]
    IDrawerManager drawerManager { get; set; } = null!;

    [Inject]
    IJoinMeetingViewModel joinMeetingViewModel { get; set; } = null!;

    #region ViewModel and Events
    [Inject]
    ICalendarEventViewModel viewModel { get; set; } = null!;

    /// <summary>
    /// A MeetingId takes precedence. The join-URL path with the subject is used only when MeetingId
    /// is null or empty.
    /// </summary>
    async Task JoinMeetingAsync()
    {
        if (!string.IsNullOrEmpty(Event.MeetingId))
        {
            await joinMeetingViewModel.SetMeetingCommand.ExecuteAsync(new SetMeetingParameters(Event.MeetingId, null));
            return;
        }
        await joinMeetingViewModel.SetTeamsMeetingCommand.ExecuteAsync(new SetTeamsMeetingParameters(Event.JoinUrl, Event.Subject));
    }

    void OnEditClick()
    {
        // The drawer needs the view-model meeting with a non-empty Id; otherwise an error snackbar
        // is shown instead.
        if (!string.IsNullOrEmpty(viewModel.Meeting?.Id))
        {
            drawerManager.OpenMeetingScheduleDrawer(viewModel.Meeting, null, viewModel.CollectionId);
        }
        else
        {
            ShowError(Strings.MeetingNotFound);
        }
    }

    async Task OnCancelClickAsync()
    {
        // Opens a confirmation dialog with confirm and close buttons and waits for the user's
        // choice below.
        var dialog = OkCancelDialog.ShowOkCancelDialog(Dialog, Strings.CancelMeeting, "confirmMeetingCancellation", Strings.ConfirmMeetingCancellation,
            true, Strings.Confirm, Strings.Close, null);
        var result = await dialog.Result;

        // A null result counts as cancelled, so only an explicit, non-cancelled result goes on to
        // cancellation.
        if (!(result?.Canceled ?? true))
        {
            if (viewModel.Meeting != null)
            {
                // The outcome is not returned here; success or failure arrives later through
                // OnNotificationRaised.
                await viewModel.CancelCommand.ExecuteAsync(null);
            }
            else
            {
                ShowError(Strings.MeetingNotFound);
            }
        }
    }

    int ParticipantCount
    {
        get
        {
            // Excludes the current user and the avatar participant, both compared ignoring case.
            // For example, four participants that include the user and the avatar person give 2.
            // Duplicate entries are counted each time.
            return Event.Participants.Count(p => !p.Email.Equals(viewModel.UserEmail, StringComparison.OrdinalIgnoreCase) &&
                (Event.AvatarParticipant == null || !p.Email.Equals(Event.AvatarParticipant.Email, StringComparison.OrdinalIgnoreCase)));
        }
    }

    async Task AddToCollection()
    {
        // && binds tighter than ||, so Teams events always pass. Other events pass only with a
        // non-null, non-private view-model meeting.
        if (Event.IsTeamsEvent || viewModel.Meeting != null && !viewModel.Meeting.Private)
        {
            // Closing open drawers first leaves the knowledge action drawer as the only one shown.
            await drawerManager.CloseOpenDrawersAsync();
            await drawerManager.OpenKnowledgeActionDrawerAsync(KnowledgeItemTypeDM.Meeting, Event, String.Empty, false);
        }
        else
        {
            ShowError(Strings.MeetingNotFound);
        }
    }

    void ShowError(string message)
    {
        // The position and clear-after-navigation settings go on the snackbar service's shared
        // Configuration, so they also affect later snackbars. The hide duration and icon settings
        // apply to this message only.
        Snackbar.Add(message, Severity.Error, config =>
        {
            Snackbar.Configuration.PositionClass = "mud-snackbar-location-top-center";
            Snackbar.Configuration.ClearAfterNavigation = false;
            config.HideTransitionDuration = 3;
            config.HideIcon = true;
        });
    }

    void OnNotificationRaised(Utility.Notification.NotificationArgs<MeetingNotificationCodeDM, object> notification)
    {
        // Only the two cancellation codes produce a snackbar; any other code is ignored.
        switch (notification.Code)
        {
            case MeetingNotificationCodeDM.CancelledSuccessfully:
                // Success uses Normal severity with its own icon, while failure goes through
                // ShowError with the error style.
                Snackbar.Add(Strings.MeetingCancelled, Severity.Normal, config =>
                {
                    Snackbar.Configuration.PositionClass = "mud-snackbar-location-top-center";
                    config.HideTransitionDuration = 3;
                    config.Icon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 11H7v2h2v-2zm4 0h-2v2h2v-2zm4 0h-2v2h2v-2zm2-7h-1V2h-2v2H8V2H6v2H5c-1.11 0-1.99.9-1.99 2L3 20c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V6c0-1.1-.9-2-2-2zm0 16H5V9h14v11z\"/>";
                });
                break;
            case MeetingNotificationCodeDM.CancelFailed:
                ShowError(Strings.CancelFailed);
                break;
        }
    }
    #endregion
}
