/*
 * Shows a meetings page with a date picker and two lists for the chosen day: calendar events and
 * scheduled jobs. Startup sets up tracking, binds the calendar view model, and loads events for
 * today. Each date change goes through OnCalendarDateSelected into CalendarDateChanged, which
 * rebuilds the shared title and reloads events. A chip set switches between the lists by swapping
 * style strings, so both lists stay in the render tree. When the view model reports ShowCalendar
 * as false, the page renders only Unauthorized; otherwise the layout depends on
 * LayoutViewModel.IsMobile.
 */
#nullable enable

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Selrodex.UnifiedClient.SharedUI.Layouts;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.SharedUI.Components.Auth;
using Selrodex.UnifiedClient.SharedUI.Components.Calendar;
using Selrodex.UnifiedClient.SharedUI.Components.Flow;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Utility.Extensions;

namespace Selrodex.UnifiedClient.SharedUI.Pages;

[Authorize]
[Layout(typeof(DefaultLayout))]
[Route("/meetings")]
public class Meetings : NowComponent, IDisposable
{
    /// <summary>
    /// Hides whichever list is not selected; !important lets it override the stack's own styles.
    /// </summary>
    private const string DontDisplay = "display:none !important;";
    /// <summary>
    /// Highlights the chip of the list that is currently visible.
    /// </summary>
    private const string SelectedChipStyle = "color: var(--mud-palette-info-text) !important; background-color: var(--mud-palette-info) !important;";

    [Inject]
    private IDrawerManager drawerManager { get; set; } = null!;

    [Inject]
    private ICalendarViewModel calendarViewModel { get; set; } = null!;

    /// <summary>
    /// These four style fields start in the Calendar selection (calendar list shown and its chip
    /// highlighted, flow list hidden) and are always reassigned together in
    /// HandleSelectedViewChanged.
    /// </summary>
    private string _calendarListStyle = string.Empty;
    private string _flowListStyle = "display:none !important;";

    private string _calendarChipStyle = "color: var(--mud-palette-info-text) !important; background-color: var(--mud-palette-info) !important;";
    private string _flowChipStyle = string.Empty;

    /// <summary>
    /// Filled by the reference capture in BuildDatePicker and null until the first render, which is
    /// why GoToToday and GoToDate check it before use.
    /// </summary>
    private MudDatePicker _calendar = null!;
    /// <summary>
    /// A null date means today in CalendarDateChanged and in the ScheduledJobGroup date.
    /// </summary>
    private DateTime? _calendarDate = DateTime.Today;
    /// <summary>
    /// Long-form date text shared as the title of both lists.
    /// </summary>
    private string _dateTitle = string.Empty;

    /// <summary>
    /// Used as the value type of the chip set and its chips.
    /// </summary>
    private enum ECalenderView
    {
        Flow = 0,
        Calendar = 1
    }

    /// <summary>
    /// Frames are built by hand, so each sequence number must stay fixed at its call site for the
    /// renderer's diff to match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Emitted before the authorization check, so this centering rule is present even when only
        // Unauthorized is shown.
        builder.AddMarkupContent(0, "<style>\r\n    .mud-picker-calendar-content {\r\n        justify-content: center;\r\n    }\r\n</style>");

        // The return skips the header and all content, leaving only the style block and
        // Unauthorized.
        if (!calendarViewModel.ShowCalendar)
        {
            builder.OpenComponent<Unauthorized>(1);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<PageHeader>(2);
        builder.AddComponentParameter(3, "Title", Strings.Meetings);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildHeaderButtons);
        builder.CloseComponent();

        // The mobile branch stacks the picker above the lists; the desktop branch puts them side
        // by side in a grid.
        if (LayoutViewModel.IsMobile)
        {
            builder.OpenComponent<MudStack>(5);
            builder.AddComponentParameter(6, "AlignItems", (AlignItems?)AlignItems.Stretch);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildMobileContent);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MudGrid>(8);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)BuildDesktopContent);
            builder.CloseComponent();
        }
    }

    private void BuildHeaderButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Color", Color.Info);
        builder.AddComponentParameter(3, "Style", "background-color:transparent;border-color:var(--mud-palette-info-darken);color:var(--mud-palette-info-darken);");
        // Join opens the join drawer and does not depend on any policy.
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => drawerManager.OpenMeetingJoinDrawer()));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, Strings.Join)));
        builder.CloseComponent();

        builder.OpenComponent<AuthorizeView>(6);
        builder.AddComponentParameter(7, "Policy", "ScheduleMeetings");
        // The authentication state argument is ignored; the fragment only renders for users who
        // meet the ScheduleMeetings policy, so they alone see the New button.
        builder.AddAttribute(8, "ChildContent", (RenderFragment<AuthenticationState>)(_ => BuildNewMeetingButton));
        builder.CloseComponent();
    }

    private void BuildNewMeetingButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "StartIcon", Icons.Material.Filled.Add);
        builder.AddComponentParameter(3, "Color", Color.Info);
        builder.AddComponentParameter(4, "Style", "background-color:var(--mud-palette-info-darken);");
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NewMeetingClicked));
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(content => content.AddContent(0, Strings.New)));
        builder.CloseComponent();
    }

    private void BuildMobileContent(RenderTreeBuilder builder)
    {
        // The region gives BuildDatePicker its own sequence space, since its numbers 0 to 11 would
        // otherwise overlap the 1 to 4 used below.
        builder.OpenRegion(0);
        BuildDatePicker(builder, true);
        builder.CloseRegion();

        builder.OpenComponent<MudStack>(1);
        builder.AddComponentParameter(2, "Class", "m-0");
        builder.AddComponentParameter(3, "Style", "width: 100%;");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(stack => BuildViewLists(stack, true)));
        builder.CloseComponent();
    }

    private void BuildDesktopContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(0);
        // In the grid the picker takes 4 columns and the lists take the remaining 8.
        builder.AddComponentParameter(1, "xs", 4);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(item => BuildDatePicker(item, false)));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(3);
        builder.AddComponentParameter(4, "xs", 8);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudStack>(0);
            item.AddAttribute(1, "ChildContent", (RenderFragment)(stack => BuildViewLists(stack, false)));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildDatePicker(RenderTreeBuilder builder, bool isMobile)
    {
        builder.OpenComponent<MudDatePicker>(0);
        // On mobile the picker opens as a dialog; on desktop it is drawn inline.
        builder.AddComponentParameter(1, "PickerVariant", isMobile ? PickerVariant.Dialog : PickerVariant.Static);
        builder.AddComponentParameter(2, "Elevation", 0);
        builder.AddComponentParameter(3, "Rounded", true);
        builder.AddComponentParameter(4, "AutoClose", true);
        builder.AddComponentParameter(5, "ShowToolbar", false);
        if (isMobile)
        {
            // "D" shows the long date in the mobile picker's text field.
            builder.AddComponentParameter(6, "DateFormat", "D");
            builder.AddComponentParameter(7, "Style", "margin-top:0px!important");
        }
        // The date is passed one way; the field only changes in OnCalendarDateSelected through
        // DateChanged.
        builder.AddComponentParameter(8, "Date", _calendarDate);
        builder.AddComponentParameter(9, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, OnCalendarDateSelected));
        // The picker passed to the actions template is ignored, and a Today button is rendered in
        // its place.
        builder.AddAttribute(10, "PickerActions", (RenderFragment<MudPicker<DateTime?>>)(_ => actions => BuildTodayButton(actions, isMobile)));
        // Only one picker exists at a time, because mobile and desktop content are exclusive, so a
        // single field is enough.
        builder.AddComponentReferenceCapture(11, value => _calendar = (MudDatePicker)value);
        builder.CloseComponent();
    }

    private void BuildTodayButton(RenderTreeBuilder builder, bool isMobile)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        if (isMobile)
        {
            // On mobile the button uses the same darker info background as the header's New
            // button.
            builder.AddComponentParameter(2, "Style", "background-color:var(--mud-palette-info-darken);");
        }
        builder.AddComponentParameter(3, "Class", "ml-auto mr-auto");
        builder.AddComponentParameter(4, "Color", Color.Primary);
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToToday));
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(content => content.AddContent(0, Strings.Today)));
        builder.CloseComponent();
    }

    private void BuildViewLists(RenderTreeBuilder builder, bool isMobile)
    {
        // The view selector renders only when FlowAuthenticationView authorizes. Without it, users
        // keep the initial calendar selection and cannot switch.
        builder.OpenComponent<FlowAuthenticationView>(0);
        builder.AddAttribute(1, "Authorized", (RenderFragment)BuildViewSelector);
        builder.AddAttribute(2, "NotAuthorized", (RenderFragment)(_ => { }));
        builder.CloseComponent();

        builder.OpenComponent<MudStack>(3);
        // Visibility is controlled by style alone, so CalendarEventGroup stays mounted while
        // hidden.
        builder.AddComponentParameter(4, "Style", _calendarListStyle);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<CalendarEventGroup>(0);
            if (!isMobile)
            {
                // The title is left out on mobile, where the picker field already shows the date
                // in the same "D" format.
                stack.AddComponentParameter(1, "Title", _dateTitle);
            }
            stack.AddComponentParameter(2, "Events", calendarViewModel.Events);
            stack.AddComponentParameter(3, "IsBusy", calendarViewModel.IsBusy);
            if (isMobile)
            {
                stack.AddComponentParameter(4, "IsMobile", true);
            }
            stack.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudStack>(6);
        builder.AddComponentParameter(7, "Style", _flowListStyle);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<FlowAuthenticationView>(0);
            stack.AddAttribute(1, "Authorized", (RenderFragment)(authorized =>
            {
                authorized.OpenComponent<ScheduledJobGroup>(0);
                authorized.AddComponentParameter(1, "Title", _dateTitle);
                // A null picker date falls back to today, matching the range used by
                // CalendarDateChanged.
                authorized.AddComponentParameter(2, "Date", _calendarDate.HasValue ? _calendarDate.Value : DateTime.Today);
                authorized.CloseComponent();
            }));
            stack.AddAttribute(2, "NotAuthorized", (RenderFragment)(_ => { }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildViewSelector(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudChipSet<ECalenderView>>(0);
        builder.AddComponentParameter(1, "SelectionMode", SelectionMode.SingleSelection);
        // In single selection mode, picking a chip reports its ECalenderView value to
        // HandleSelectedViewChanged.
        builder.AddComponentParameter(2, "SelectedValueChanged", EventCallback.Factory.Create<ECalenderView>(this, HandleSelectedViewChanged));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(chips =>
        {
            BuildViewChip(chips, 0, _calendarChipStyle, ECalenderView.Calendar, Strings.Calendar, true);
            BuildViewChip(chips, 1, _flowChipStyle, ECalenderView.Flow, Strings.ScheduledJobs, false);
        }));
        builder.CloseComponent();
    }

    private static void BuildViewChip(RenderTreeBuilder builder, int sequence, string style, ECalenderView value, string text, bool selected)
    {
        // Wrapping each chip in a region lets both calls reuse inner sequences 0 to 6 without
        // colliding.
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudChip<ECalenderView>>(0);
        builder.AddComponentParameter(1, "Style", style);
        builder.AddComponentParameter(2, "Variant", Variant.Filled);
        builder.AddComponentParameter(3, "Color", Color.Primary);
        if (selected)
        {
            builder.AddComponentParameter(4, "Selected", true);
        }
        builder.AddComponentParameter(5, "Value", value);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    protected override async Task OnInitializedAsync()
    {
        InitializeTracking("pages", "meetings");
        // The view model is bound here so its changes, such as Events and IsBusy, reach this page.
        SetBindingContext(calendarViewModel);

        StartProcessingBreakpointChanges();

        // The first load uses today, because _calendarDate starts at DateTime.Today.
        await CalendarDateChanged();
    }

    /// <summary>
    /// The class lists IDisposable again, so disposal through the interface maps to this method,
    /// which passes on to the base cleanup.
    /// </summary>
    public new void Dispose()
    {
        base.Dispose();
    }

    private void HandleSelectedViewChanged(ECalenderView selectedView)
    {
        // For example, choosing Flow shows the flow list and highlights its chip, while the
        // calendar list gets DontDisplay and its chip loses the highlight.
        if (selectedView == ECalenderView.Calendar)
        {
            _calendarListStyle = string.Empty;
            _calendarChipStyle = SelectedChipStyle;

            _flowListStyle = DontDisplay;
            _flowChipStyle = string.Empty;
        }
        else
        {
            _flowListStyle = string.Empty;
            _flowChipStyle = SelectedChipStyle;

            _calendarListStyle = DontDisplay;
            _calendarChipStyle = string.Empty;
        }
    }

    private async Task OnCalendarDateSelected(DateTime? date)
    {
        // The date is stored before the reload so the title and the ScheduledJobGroup date use the
        // new value.
        _calendarDate = date;
        await CalendarDateChanged();
    }

    private async Task CalendarDateChanged()
    {
        // Date drops any time part, so the range starts at midnight and ends at EndOfDay of that
        // day; a null date uses today.
        var startDate = (_calendarDate ?? DateTime.Today).Date;
        var endDate = startDate.EndOfDay();

        // "D" gives the long date pattern of the current culture.
        _dateTitle = startDate.ToString("D");

        // The title is set before the await, so it can show the new date while events are still
        // loading.
        await calendarViewModel.LoadEventsForDateRangeAsync(startDate, endDate);
    }

    private async Task GoToToday()
    {
        if (_calendar is not null)
        {
            // Navigation happens first, then the picker is closed, which dismisses the dialog on
            // mobile.
            await GoToDate(DateTime.Today);
            await _calendar.CloseAsync();
        }
    }

    private async Task GoToDate(DateTime newDate)
    {
        if (_calendar is not null)
        {
            // The DateTime is compared with a nullable field, so a null stored date counts as
            // different and still triggers navigation.
            if (newDate != _calendarDate)
            {
                await _calendar.GoToDate(newDate);
            }
        }
    }

    private void NewMeetingClicked()
    {
        // The stored date, which may be null, is passed as the second argument, and the first
        // argument is null.
        drawerManager.OpenMeetingScheduleDrawer(null, _calendarDate);
    }
}
