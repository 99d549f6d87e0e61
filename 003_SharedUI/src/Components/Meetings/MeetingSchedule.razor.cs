/*
 * Renders the meeting create-or-edit form by building the render tree by hand, and binds its
 * inputs straight to the injected create-or-update view model's MeetingParameters and participant
 * collection. On initialization it either seeds a new meeting from SelectedTime or loads the given
 * Meeting, and only then subscribes to the view model's notifications; Dispose removes that
 * subscription. After each render a JavaScript call measures the container's top offset, and
 * _containerHeight uses it so the paper fills the rest of the viewport. A success notification
 * either shows a snackbar for a scheduled meeting or joins the meeting for meet now, then closes
 * the drawers. A failure notification becomes a closable inline alert held in _notification.
 */
using EverCodo.ChangesMonitoring;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components.Authorization;

namespace Selrodex.UnifiedClient.SharedUI.Components.Meetings;

public partial class MeetingSchedule : NowComponent, IDisposable
{
    [Inject] IJSRuntime JS { get; set; }
    [Inject] ISnackbar snackbar { get; set; }
    [Inject] IDrawerManager drawerManager { get; set; }
    [Inject] IJoinMeetingViewModel joinMeetingViewModel { get; set; }
    /// <summary>
    /// Holds all of the form's state. The render code reads it on every render and the callbacks
    /// write straight into it, so this component keeps no copy of the meeting fields.
    /// </summary>
    [Inject] ICreateOrUpdateMeetingViewModel viewModel { get; set; }


    /// <summary>
    /// A null Meeting, or one with an empty Id, puts the form in create mode (see _isCreating and
    /// OnInitializedAsync). Otherwise the form edits this meeting.
    /// </summary>
    [Parameter, EditorRequired] public MeetingDM Meeting { get; set; }
    /// <summary>
    /// Used only in create mode, where it is passed to InitializeScheduledCreateMeetingAsync.
    /// Editing an existing meeting ignores it.
    /// </summary>
    [Parameter, EditorRequired] public DateTime SelectedTime { get; set; }
    /// <summary>
    /// When non-empty, this id is passed into initialization, the collection chip is disabled and
    /// the Private switch is not rendered, so the collection cannot be changed from this form.
    /// </summary>
    [Parameter] public string KnowledgeCollectionId { get; set; } = null;


    /// <summary>
    /// Pixel distance from the top of the viewport to the container, as measured in
    /// OnAfterRenderAsync. It stays 0 until the first measurement completes.
    /// </summary>
    private int _containerTop;
    /// <summary>
    /// With _containerTop at 120, this yields "calc(&lt;viewport height string&gt; - 120px)", so
    /// the paper stretches from its own top to the bottom of the viewport.
    /// </summary>
    private string _containerHeight => $"calc({LayoutViewModel.ViewportHeightStr} - {_containerTop}px)";
    /// <summary>
    /// Mobile layouts open the date and time pickers as a dialog; other layouts show them inline.
    /// </summary>
    private PickerVariant _pickerVariant => LayoutViewModel.IsMobile ? PickerVariant.Dialog : PickerVariant.Inline;
    private string _timeFormat => System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.ShortTimePattern;
    /// <summary>
    /// "tt" is the .NET AM/PM designator specifier. An en-US pattern such as "h:mm tt" gives true
    /// and a 24-hour pattern such as "HH:mm" gives false, so the time pickers follow the user's UI
    /// culture.
    /// </summary>
    private bool _useAmPm => System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.ShortTimePattern.Contains("tt");
    /// <summary>
    /// Makes the same test as OnInitializedAsync, so the buttons and the schedule/meet-now choice
    /// match the initialization path that was taken.
    /// </summary>
    private bool _isCreating => string.IsNullOrEmpty(Meeting?.Id);
    /// <summary>
    /// Filled by the reference captures in the time-picker markup. The custom Cancel and OK buttons
    /// call these references, which exist by the time a user can click those buttons.
    /// </summary>
    private MudTimePicker _toTimePicker, _fromTimePicker;
    /// <summary>
    /// Replaced with a new instance when a create or update fails. Reset from the alert's close
    /// icon hides it again.
    /// </summary>
    private AlertNotificationHelper _notification = new();

    /// <summary>
    /// Outer paper whose height is the computed viewport remainder. Each sequence number is a fixed
    /// constant at its position, which is what Blazor's diffing relies on, so a number must not be
    /// reused or computed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        // This id must match the element id passed to GetTopOfElementById in OnAfterRenderAsync,
        // otherwise the measurement finds nothing to measure.
        builder.AddAttribute(1, "id", "meeting-schedule-container");
        builder.AddAttribute(2, "Height", _containerHeight);
        builder.AddAttribute(3, "Class", "d-flex flex-column");
        builder.AddAttribute(4, "Outlined", false);
        builder.AddAttribute(5, "Elevation", 0);
        builder.AddAttribute(6, "ChildContent", new RenderFragment(paper =>
        {
            paper.OpenComponent<MudStack>(7);
            paper.AddAttribute(8, "Class", "flex-fill");
            paper.AddAttribute(9, "ChildContent", new RenderFragment(RenderScheduleContent));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the form from top to bottom. Every visibility condition is read from the view model
    /// on each render, so changing a flag such as IsScheduledMeeting reshapes the form on the next
    /// render.
    /// </summary>
    private void RenderScheduleContent(RenderTreeBuilder builder)
    {
        // The info alert appears only for scheduled meetings whose start time is already earlier
        // than the local clock. Meet-now meetings never show it.
        if (viewModel.IsScheduledMeeting && viewModel.MeetingParameters.StartTime < DateTime.Now)
        {
            builder.OpenComponent<MudAlert>(10);
            builder.AddAttribute(11, "Class", "mx-4 py-0 px-1");
            builder.AddAttribute(12, "Severity", Severity.Info);
            builder.AddAttribute(13, "Variant", Variant.Text);
            builder.AddAttribute(14, "ChildContent", new RenderFragment(alert => alert.AddContent(15, Strings.MeetingHasPassed)));
            builder.CloseComponent();
        }

        // The error alert appears while _notification is visible. Its close icon calls Reset
        // through an EventCallback, which re-renders this component and removes the alert.
        if (_notification.Visible)
        {
            builder.OpenComponent<MudAlert>(16);
            builder.AddAttribute(17, "Class", "mx-4 my-2 pa-2");
            builder.AddAttribute(18, "Severity", _notification.Severity);
            builder.AddAttribute(19, "Variant", Variant.Filled);
            builder.AddAttribute(20, "ShowCloseIcon", true);
            builder.AddAttribute(21, "CloseIconClicked", EventCallback.Factory.Create<MudAlert>(this, () => _notification.Reset()));
            builder.AddAttribute(22, "ChildContent", new RenderFragment(alert => alert.AddContent(23, _notification.Text)));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudField>(24);
        builder.AddAttribute(25, "Label", Strings.Subject);
        builder.AddAttribute(26, "Variant", Variant.Outlined);
        builder.AddAttribute(27, "InnerPadding", false);
        builder.AddAttribute(28, "Class", "ma-0 pt-2 px-4 flex-initial");
        builder.AddAttribute(29, "ChildContent", new RenderFragment(field =>
        {
            field.OpenComponent<MudTextField<string>>(30);
            field.AddAttribute(31, "id", BuildId("subjectTerm"));
            field.AddAttribute(32, "Clearable", true);
            field.AddAttribute(33, "Underline", false);
            field.AddAttribute(34, "Margin", Margin.Dense);
            field.AddAttribute(35, "Placeholder", Strings.NameThisMeeting);
            field.AddAttribute(36, "Style", "margin-top:0px!important");
            // With a 200 ms debounce, TextChanged fires once typing pauses, so Topic is not
            // rewritten on every keystroke.
            field.AddAttribute(37, "DebounceInterval", 200d);
            field.AddAttribute(38, "Variant", Variant.Text);
            field.AddAttribute(39, "Text", viewModel.MeetingParameters.Topic);
            field.AddAttribute(40, "TextChanged", EventCallback.Factory.Create<string>(this, value => viewModel.MeetingParameters.Topic = value));
            field.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudField>(42);
        builder.AddAttribute(43, "Label", Strings.AddParticipants);
        builder.AddAttribute(44, "Variant", Variant.Outlined);
        builder.AddAttribute(45, "InnerPadding", false);
        builder.AddAttribute(46, "Class", "ma-0 pa-2 px-4 flex-initial");
        builder.AddAttribute(47, "ChildContent", new RenderFragment(field =>
        {
            field.OpenElement(48, "div");
            // The whole participant area is one click target that opens the participant selector
            // drawer. Chips inside it handle their own close action.
            field.AddAttribute(49, "onclick", new Action(OpenParticipantsSelectorOnClick));
            field.AddAttribute(50, "style", "cursor: pointer");
            field.OpenElement(51, "div");
            field.AddAttribute(52, "class", "search-bar-chips-container");
            // A participant that is not a UserParticipantDM is shown only while AllowGuests is on.
            // Turning guests off only hides those entries here and does not remove them from
            // MeetingParticipants.
            foreach (var participant in viewModel.MeetingParticipants)
            {
                if (participant.Value is UserParticipantDM || viewModel.MeetingParameters.AllowGuests)
                {
                    field.OpenComponent<MeetingParticipantChip>(53);
                    field.AddAttribute(54, "Participant", participant.Value);
                    field.AddAttribute(55, "OnClose", new Action<MeetingParticipantDM>(ParticipantChipOnClose));
                    // Keying each chip by participant key lets Blazor keep the right chip instance
                    // when another participant is removed, instead of matching chips by position.
                    field.SetKey(participant.Key);
                    field.CloseComponent();
                }
            }
            field.CloseElement();
            field.OpenComponent<MudText>(57);
            field.AddAttribute(58, "Class", "pt-1 pb-2 user-select-none");
            field.AddAttribute(59, "Style", "opacity: 0.42");
            field.AddAttribute(60, "ChildContent", new RenderFragment(text => text.AddContent(61, Strings.ClickToAddParticipants)));
            field.CloseComponent();
            field.CloseElement();
        }));
        builder.CloseComponent();

        // The guest toggle is rendered only when the view model permits changing it. Otherwise the
        // current AllowGuests value still controls which chips are shown.
        if (viewModel.CanToggleGuests)
        {
            builder.OpenComponent<MudStack>(62);
            builder.AddAttribute(63, "Row", true);
            builder.AddAttribute(64, "Justify", Justify.FlexEnd);
            builder.AddAttribute(65, "Class", "ma-0 px-0 flex-initial");
            builder.AddAttribute(66, "ChildContent", new RenderFragment(stack =>
            {
                stack.OpenComponent<MudSwitch<bool>>(67);
                stack.AddAttribute(68, "id", BuildId("AllowGuests"));
                stack.AddAttribute(69, "Label", Strings.AllowGuests);
                stack.AddAttribute(70, "LabelPosition", LabelPosition.End);
                stack.AddAttribute(71, "Color", Color.Info);
                stack.AddAttribute(72, "Value", viewModel.MeetingParameters.AllowGuests);
                stack.AddAttribute(73, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => viewModel.MeetingParameters.AllowGuests = value));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        // The schedule/meet-now choice exists only in create mode. Editing keeps whatever
        // IsScheduledMeeting value the view model loaded.
        if (_isCreating)
        {
            builder.OpenComponent<MudRadioGroup<bool>>(74);
            builder.AddAttribute(75, "Class", "px-1");
            builder.AddAttribute(76, "Value", viewModel.IsScheduledMeeting);
            // Choosing meet now (false) hides the date, time and message section below on the next
            // render and relabels the create button.
            builder.AddAttribute(77, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => viewModel.IsScheduledMeeting = value));
            builder.AddAttribute(78, "ChildContent", new RenderFragment(group =>
            {
                group.OpenComponent<MudRadio<bool>>(79);
                group.AddAttribute(80, "Class", "mx-0");
                group.AddAttribute(81, "Value", true);
                group.AddAttribute(82, "Color", Color.Primary);
                group.AddAttribute(83, "ChildContent", new RenderFragment(radio => radio.AddContent(84, Strings.ScheduleMeeting)));
                group.CloseComponent();
                group.OpenComponent<MudRadio<bool>>(86);
                group.AddAttribute(87, "Class", "mx-0");
                group.AddAttribute(88, "Value", false);
                group.AddAttribute(89, "Color", Color.Primary);
                group.AddAttribute(90, "ChildContent", new RenderFragment(radio => radio.AddContent(91, Strings.MeetNow)));
                group.CloseComponent();
            }));
            builder.CloseComponent();
        }

        // The From/To date and time pickers and the message field are rendered only for scheduled
        // meetings.
        if (viewModel.IsScheduledMeeting)
        {
            builder.OpenComponent<MudStack>(92);
            builder.AddAttribute(93, "Row", true);
            builder.AddAttribute(94, "ChildContent", new RenderFragment(stack =>
            {
                stack.OpenComponent<MudField>(95);
                stack.AddAttribute(96, "Label", Strings.From);
                stack.AddAttribute(97, "Variant", Variant.Outlined);
                stack.AddAttribute(98, "InnerPadding", false);
                stack.AddAttribute(99, "Class", "ma-0 pl-4 flex-initial");
                stack.AddAttribute(100, "ChildContent", new RenderFragment(field =>
                {
                    field.OpenComponent<MudDatePicker>(101);
                    field.AddAttribute(102, "id", BuildId("fromDatePicker"));
                    field.AddAttribute(103, "Underline", false);
                    field.AddAttribute(104, "Margin", Margin.Dense);
                    field.AddAttribute(105, "AutoClose", true);
                    field.AddAttribute(106, "Style", "margin-top:0px!important");
                    field.AddAttribute(107, "PickerVariant", _pickerVariant);
                    field.AddAttribute(108, "AnchorOrigin", Origin.CenterRight);
                    field.AddAttribute(109, "TransformOrigin", Origin.CenterCenter);
                    field.AddAttribute(110, "Date", viewModel.MeetingParameters.FromDate);
                    // Unlike the text fields, date and time changes go through the named Set…Async
                    // handlers rather than inline setter lambdas.
                    field.AddAttribute(111, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, SetFromDateAsync));
                    field.CloseComponent();
                }));
                stack.CloseComponent();

                stack.OpenComponent<MudField>(113);
                stack.AddAttribute(114, "Variant", Variant.Outlined);
                stack.AddAttribute(115, "InnerPadding", false);
                stack.AddAttribute(116, "Class", "ma-0 pr-4 flex-initial");
                stack.AddAttribute(117, "ChildContent", new RenderFragment(field =>
                {
                    field.OpenComponent<MudTimePicker>(118);
                    field.AddAttribute(119, "id", BuildId("fromTimePicker"));
                    // Minutes can be picked only in steps of five, for example 10:00, 10:05 or
                    // 10:10.
                    field.AddAttribute(120, "MinuteSelectionStep", 5);
                    field.AddAttribute(121, "AmPm", _useAmPm);
                    field.AddAttribute(122, "Underline", false);
                    field.AddAttribute(123, "Margin", Margin.Dense);
                    field.AddAttribute(124, "Style", "margin-top:0px!important");
                    field.AddAttribute(125, "TimeFormat", _timeFormat);
                    field.AddAttribute(126, "PickerVariant", _pickerVariant);
                    field.AddAttribute(127, "AnchorOrigin", Origin.CenterLeft);
                    field.AddAttribute(128, "TransformOrigin", Origin.CenterCenter);
                    field.AddAttribute(129, "Time", viewModel.MeetingParameters.FromTime);
                    field.AddAttribute(130, "TimeChanged", EventCallback.Factory.Create<TimeSpan?>(this, SetFromTimeAsync));
                    // Replaces the picker's default actions. Cancel calls CloseAsync(false), which
                    // closes without committing the picked time; OK calls CloseAsync(true), which
                    // commits it and raises TimeChanged. Both go through the captured
                    // _fromTimePicker.
                    field.AddAttribute(131, "PickerActions", new RenderFragment<MudPicker<TimeSpan?>>(context => actions =>
                    {
                        actions.OpenComponent<MudButton>(132);
                        actions.AddAttribute(133, "Class", "mr-auto align-self-start");
                        actions.AddAttribute(134, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await _fromTimePicker.CloseAsync(false)));
                        actions.AddAttribute(135, "ChildContent", new RenderFragment(button => button.AddContent(136, Strings.Cancel)));
                        actions.CloseComponent();
                        actions.OpenComponent<MudButton>(138);
                        actions.AddAttribute(139, "Color", Color.Primary);
                        actions.AddAttribute(140, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await _fromTimePicker.CloseAsync(true)));
                        actions.AddAttribute(141, "ChildContent", new RenderFragment(button => button.AddContent(142, Strings.Ok)));
                        actions.CloseComponent();
                    }));
                    // Captures the From time picker instance for the action buttons above. The
                    // capture runs again on each render of this section.
                    field.AddComponentReferenceCapture(143, value => _fromTimePicker = (MudTimePicker)value);
                    field.CloseComponent();
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudStack>(145);
            builder.AddAttribute(146, "Row", true);
            builder.AddAttribute(147, "ChildContent", new RenderFragment(stack =>
            {
                stack.OpenComponent<MudField>(148);
                stack.AddAttribute(149, "Label", Strings.To);
                stack.AddAttribute(150, "Variant", Variant.Outlined);
                stack.AddAttribute(151, "InnerPadding", false);
                stack.AddAttribute(152, "Class", "ma-0 pl-4 flex-initial");
                stack.AddAttribute(153, "ChildContent", new RenderFragment(field =>
                {
                    field.OpenComponent<MudDatePicker>(154);
                    field.AddAttribute(155, "id", BuildId("toDatePicker"));
                    field.AddAttribute(156, "Underline", false);
                    field.AddAttribute(157, "Margin", Margin.Dense);
                    field.AddAttribute(158, "AutoClose", true);
                    field.AddAttribute(159, "Style", "margin-top:0px!important");
                    field.AddAttribute(160, "PickerVariant", _pickerVariant);
                    field.AddAttribute(161, "AnchorOrigin", Origin.CenterRight);
                    field.AddAttribute(162, "TransformOrigin", Origin.CenterCenter);
                    field.AddAttribute(163, "Date", viewModel.MeetingParameters.ToDate);
                    field.AddAttribute(164, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, SetToDateAsync));
                    field.CloseComponent();
                }));
                stack.CloseComponent();

                stack.OpenComponent<MudField>(166);
                stack.AddAttribute(167, "Variant", Variant.Outlined);
                stack.AddAttribute(168, "InnerPadding", false);
                stack.AddAttribute(169, "Class", "ma-0 pr-4 flex-initial");
                stack.AddAttribute(170, "ChildContent", new RenderFragment(field =>
                {
                    field.OpenComponent<MudTimePicker>(171);
                    field.AddAttribute(172, "id", BuildId("toTimePicker"));
                    field.AddAttribute(173, "MinuteSelectionStep", 5);
                    field.AddAttribute(174, "AmPm", _useAmPm);
                    field.AddAttribute(175, "Underline", false);
                    field.AddAttribute(176, "Margin", Margin.Dense);
                    field.AddAttribute(177, "Style", "margin-top:0px!important");
                    field.AddAttribute(178, "TimeFormat", _timeFormat);
                    field.AddAttribute(179, "PickerVariant", _pickerVariant);
                    field.AddAttribute(180, "AnchorOrigin", Origin.CenterLeft);
                    field.AddAttribute(181, "TransformOrigin", Origin.CenterCenter);
                    field.AddAttribute(182, "Time", viewModel.MeetingParameters.ToTime);
                    field.AddAttribute(183, "TimeChanged", EventCallback.Factory.Create<TimeSpan?>(this, SetToTimeAsync));
                    // Same Cancel/OK pair as the From picker, but bound to _toTimePicker, so each
                    // set of buttons closes only its own picker.
                    field.AddAttribute(184, "PickerActions", new RenderFragment<MudPicker<TimeSpan?>>(context => actions =>
                    {
                        actions.OpenComponent<MudButton>(185);
                        actions.AddAttribute(186, "Class", "mr-auto align-self-start");
                        actions.AddAttribute(187, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await _toTimePicker.CloseAsync(false)));
                        actions.AddAttribute(188, "ChildContent", new RenderFragment(button => button.AddContent(189, Strings.Cancel)));
                        actions.CloseComponent();
                        actions.OpenComponent<MudButton>(191);
                        actions.AddAttribute(192, "Color", Color.Primary);
                        actions.AddAttribute(193, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await _toTimePicker.CloseAsync(true)));
                        actions.AddAttribute(194, "ChildContent", new RenderFragment(button => button.AddContent(195, Strings.Ok)));
                        actions.CloseComponent();
                    }));
                    field.AddComponentReferenceCapture(196, value => _toTimePicker = (MudTimePicker)value);
                    field.CloseComponent();
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudField>(197);
            builder.AddAttribute(198, "Label", Strings.Message);
            builder.AddAttribute(199, "Variant", Variant.Outlined);
            builder.AddAttribute(200, "InnerPadding", false);
            builder.AddAttribute(201, "Class", "ma-0 px-4 flex-initial");
            builder.AddAttribute(202, "ChildContent", new RenderFragment(field =>
            {
                field.OpenComponent<MudTextField<string>>(203);
                field.AddAttribute(204, "id", BuildId("message"));
                field.AddAttribute(205, "Clearable", true);
                field.AddAttribute(206, "Underline", false);
                field.AddAttribute(207, "Margin", Margin.Dense);
                field.AddAttribute(208, "Placeholder", Strings.AddMessageToMeeting);
                // Four lines make this a multi-line text area for the invitation message.
                field.AddAttribute(209, "Lines", 4);
                field.AddAttribute(210, "Style", "margin-top:0px!important");
                field.AddAttribute(211, "DebounceInterval", 200d);
                field.AddAttribute(212, "Variant", Variant.Text);
                field.AddAttribute(213, "Text", viewModel.MeetingParameters.Message);
                field.AddAttribute(214, "TextChanged", EventCallback.Factory.Create<string>(this, value => viewModel.MeetingParameters.Message = value));
                field.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudStack>(215);
        builder.AddAttribute(216, "Row", true);
        builder.AddAttribute(217, "Justify", Justify.SpaceBetween);
        builder.AddAttribute(218, "Class", "ma-0 mt-n1 pl-4 flex-initial");
        builder.AddAttribute(219, "ChildContent", new RenderFragment(stack =>
        {
            // The chip shows the chosen collection and its private state. It is disabled when the
            // collection was fixed by the KnowledgeCollectionId parameter. Its click handler does
            // nothing while the meeting is private.
            stack.OpenComponent<AddCollectionChip>(220);
            stack.AddAttribute(221, "KnowledgeCollection", viewModel.KnowledgeCollection);
            stack.AddAttribute(222, "OnClick", EventCallback.Factory.Create(this, OpenKCSelectorOnClick));
            stack.AddAttribute(223, "Private", viewModel.MeetingParameters.Private);
            stack.AddAttribute(224, "Disabled", !string.IsNullOrEmpty(KnowledgeCollectionId));
            stack.CloseComponent();

            if (string.IsNullOrEmpty(KnowledgeCollectionId))
            {
                // The Private switch renders only for users who satisfy the "PrivateMeetings"
                // authorization policy. No NotAuthorized content is given, so other users see
                // nothing in its place.
                stack.OpenComponent<AuthorizeView>(225);
                stack.AddAttribute(226, "Policy", "PrivateMeetings");
                stack.AddAttribute(227, "Authorized", new RenderFragment<AuthenticationState>(context => authorized =>
                {
                    authorized.OpenComponent<MudSwitch<bool>>(228);
                    authorized.AddAttribute(229, "id", BuildId("Private"));
                    authorized.AddAttribute(230, "Label", Strings.Private);
                    authorized.AddAttribute(231, "LabelPosition", LabelPosition.End);
                    authorized.AddAttribute(232, "Color", Color.Info);
                    authorized.AddAttribute(233, "Value", viewModel.MeetingParameters.Private);
                    authorized.AddAttribute(234, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => viewModel.MeetingParameters.Private = value));
                    authorized.CloseComponent();
                }));
                stack.CloseComponent();
            }
        }));
        builder.CloseComponent();

        // Inside the flex-column paper the spacer takes up the free height, which pushes the
        // action buttons to the bottom.
        builder.OpenComponent<MudSpacer>(236);
        builder.CloseComponent();

        builder.OpenComponent<MudStack>(238);
        builder.AddAttribute(239, "Row", true);
        builder.AddAttribute(240, "Justify", Justify.FlexEnd);
        builder.AddAttribute(241, "Class", "ma-4 flex-initial");
        builder.AddAttribute(242, "ChildContent", new RenderFragment(stack =>
        {
            // Create mode renders one button and returns early, so the Discard and Update buttons
            // are never built for a new meeting.
            if (_isCreating)
            {
                stack.OpenComponent<MudButton>(243);
                stack.AddAttribute(244, "id", BuildId("createMeetingBtn"));
                stack.AddAttribute(245, "Variant", Variant.Filled);
                stack.AddAttribute(246, "Color", Color.Primary);
                stack.AddAttribute(247, "Style", "background-color:var(--mud-palette-info-darken);");
                // Disabled while a command runs or while nothing has changed. The label reads Send
                // for a scheduled meeting and StartMeeting for meet now.
                stack.AddAttribute(248, "Disabled", viewModel.IsBusy || !viewModel.IsChanged);
                stack.AddAttribute(249, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateMeetingOnClick));
                stack.AddAttribute(250, "ChildContent", new RenderFragment(button => button.AddContent(251, viewModel.IsScheduledMeeting ? Strings.Send : Strings.StartMeeting)));
                stack.CloseComponent();
                return;
            }

            stack.OpenComponent<MudButton>(252);
            stack.AddAttribute(253, "id", BuildId("discardBtn"));
            stack.AddAttribute(254, "Variant", Variant.Outlined);
            stack.AddAttribute(255, "Color", Color.Primary);
            // Discard and Update share the same busy/unchanged rule, so both become enabled
            // together after the first edit.
            stack.AddAttribute(256, "Disabled", viewModel.IsBusy || !viewModel.IsChanged);
            stack.AddAttribute(257, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DiscardOnClick));
            stack.AddAttribute(258, "ChildContent", new RenderFragment(button => button.AddContent(259, Strings.Discard)));
            stack.CloseComponent();

            stack.OpenComponent<MudButton>(261);
            stack.AddAttribute(262, "id", BuildId("updateMeetingBtn"));
            stack.AddAttribute(263, "Variant", Variant.Filled);
            stack.AddAttribute(264, "Color", Color.Primary);
            stack.AddAttribute(265, "Style", "background-color:var(--mud-palette-info-darken);");
            stack.AddAttribute(266, "Disabled", viewModel.IsBusy || !viewModel.IsChanged);
            stack.AddAttribute(267, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateMeetingOnClick));
            stack.AddAttribute(268, "ChildContent", new RenderFragment(button => button.AddContent(269, Strings.Update)));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Order matters here. Tracking and the binding context are set up before the view model is
    /// initialized, and the notification handler is attached only after initialization has
    /// finished, so notifications raised during initialization are not handled here.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        InitializeTracking(root: "meetings", components: new[] { "schedule" });
        SetBindingContext(viewModel);
        StartProcessingBreakpointChanges();
        StartProcessingViewportSizeChanges();

        // Create mode seeds the new meeting from SelectedTime, the current local time and the
        // optional collection id. Edit mode loads the given Meeting.
        if (string.IsNullOrEmpty(Meeting?.Id))
            await viewModel.InitializeScheduledCreateMeetingAsync(SelectedTime, DateTime.Now, KnowledgeCollectionId);
        else
            await viewModel.InitializeWithExistingMeetingAsync(Meeting);

        viewModel.NotificationRaised += OnNotificationRaised;
    }

    /// <summary>
    /// Detaches the handler so the view model's event no longer references this component, then
    /// runs the base disposal.
    /// </summary>
    public void Dispose()
    {
        viewModel.NotificationRaised -= OnNotificationRaised;
        base.Dispose();
    }
    /// <summary>
    /// Measures the container on every render. The first render starts with _containerTop at 0, for
    /// example giving "- 0px"; the measured value, say 120, is stored and a second render is
    /// forced. Later renders only store the new value, which takes effect on the next re-render
    /// from any cause.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        int top = await JS.InvokeAsync<int>("GetTopOfElementById", "meeting-schedule-container");
        _containerTop = top;

        // Without this forced re-render after the first render, the height would keep the 0px
        // offset until some other change re-rendered the component.
        if (firstRender)
            StateHasChanged();
    }
    /// <summary>
    /// Opening the collection selector is blocked while the meeting is private. The chip can still
    /// be clicked, but nothing opens.
    /// </summary>
    private void OpenKCSelectorOnClick()
    {
        if (!viewModel.MeetingParameters.Private)
            drawerManager.OpenMeetingKCSelectorDrawer();
    }
    private void OpenParticipantsSelectorOnClick()
    {
        drawerManager.OpenMeetingParticipantSelectorDrawer(false);
    }
    /// <summary>
    /// The command's outcome is not returned here. It arrives through NotificationRaised, which
    /// shows the snackbar, joins the meeting, or shows the error alert.
    /// </summary>
    private async Task CreateMeetingOnClick()
    {
        await viewModel.CreateMeetingCommand.ExecuteAsync(null);
    }
    /// <summary>
    /// As with create, success or failure of the update is reported through OnNotificationRaised.
    /// </summary>
    private async Task UpdateMeetingOnClick()
    {
        await viewModel.UpdateMeetingCommand.ExecuteAsync(null);
    }
    /// <summary>
    /// Runs the view model's reset command synchronously. The buttons then disable again once
    /// IsChanged reports no changes.
    /// </summary>
    private void DiscardOnClick()
    {
        viewModel.ResetCommand.Execute(null);
    }
    /// <summary>
    /// Joins the view model's current meeting, if there is one, and then closes any open drawers.
    /// Nothing happens when there is no current meeting.
    /// </summary>
    private async Task StartMeetingOnClick()
    {
        if (viewModel.CurrentMeeting is not null)
        {
            await joinMeetingViewModel.SetMeetingCommand.ExecuteAsync(new SetMeetingParameters(viewModel.CurrentMeeting.Id, null));
            await drawerManager.CloseOpenDrawersAsync();
        }
    }
    /// <summary>
    /// Removes the participant by key and re-renders straight away. The chip calls this through a
    /// plain Action rather than an EventCallback, so this component would not re-render on its own.
    /// </summary>
    private void ParticipantChipOnClose(MeetingParticipantDM participant)
    {
        viewModel.MeetingParticipants.Remove(participant.Key);
        StateHasChanged();
    }
    /// <summary>
    /// Reacts to the view model's outcome codes. Both success codes either show a snackbar
    /// (scheduled) or join the new meeting (meet now) and then close the drawers. Both failure
    /// codes set the inline error alert. Any other code is ignored.
    /// </summary>
    private async void OnNotificationRaised(NotificationArgs<MeetingNotificationCodeDM, object> notification)
    {
        switch (notification.Code)
        {
            case MeetingNotificationCodeDM.CreatedSuccessfully:
            case MeetingNotificationCodeDM.UpdatedSuccessfully:
                if (viewModel.IsScheduledMeeting)
                {
                    // The message depends on which success code arrived: created or updated.
                    snackbar.Add(
                        message: notification.Code == MeetingNotificationCodeDM.CreatedSuccessfully ? Strings.MeetingCreated : Strings.MeetingUpdated,
                        severity: Severity.Normal,
                        configure: (config) =>
                        {
                            // This sets the position on the snackbar service's shared
                            // configuration, not on this message's config, so later snackbars from
                            // the same service are affected too.
                            snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
                            // Sets this message's hide transition to 3 and gives it an icon as
                            // inline SVG path markup.
                            config.HideTransitionDuration = 3;
                            config.Icon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 11H7v2h2v-2zm4 0h-2v2h2v-2zm4 0h-2v2h2v-2zm2-7h-1V2h-2v2H8V2H6v2H5c-1.11 0-1.99.9-1.99 2L3 20c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V6c0-1.1-.9-2-2-2zm0 16H5V9h14v11z\"/>";
                        },
                        key: ""
                    );
                }
                else if (viewModel.CurrentMeeting is not null)
                    await joinMeetingViewModel.SetMeetingCommand.ExecuteAsync(new SetMeetingParameters(viewModel.CurrentMeeting.Id, null));

                // Runs after either success branch, so the form's drawer closes whether the
                // meeting was scheduled or started.
                await drawerManager.CloseOpenDrawersAsync();
                break;

            case MeetingNotificationCodeDM.CreateFailed:
            case MeetingNotificationCodeDM.UpdateFailed:
                // A fresh instance replaces any earlier one, so a second failure shows its own
                // text even after the previous alert was dismissed.
                _notification = new()
                {
                    Visible = true,
                    Severity = Severity.Error,
                    Text = notification.Code == MeetingNotificationCodeDM.CreateFailed ? Strings.FailedToCreateMeeting : Strings.FailedToUpdateMeeting,
                };
                break;
        }
    }
}
