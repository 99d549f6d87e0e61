/*
 * Renders a titled group of calendar events in one of four layouts, picked on each render from
 * ShowOnHomeScreen, Horizontal (ForceHorizontal or the layout view model's IsMobile) and the
 * IsMobile parameter. In the horizontal home-screen layout, two chevron buttons call ScrollAsync
 * on a HorizontalScrollArea captured by reference. That area's OnScrollChanged callback feeds back
 * the limits that disable the buttons. Off the home screen, OnAfterRenderAsync uses JavaScript to
 * check whether the list container is viewable and to measure its top, then builds a max-height
 * style so the list scrolls inside the viewport. Breakpoint changes mark that style for
 * recalculation.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Selrodex.UnifiedClient.SharedUI.Components.HomeScreen;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels.Models;
using Resx = Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Resources;

namespace Selrodex.UnifiedClient.SharedUI.Components.Calendar
{
    public class CalendarEventGroup : NowComponent, IDisposable
    {
        private const string MeetingsPage = "/meetings";
        private const string ChevronLeftIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.41 7.41L14 6l-6 6 6 6 1.41-1.41L10.83 12z\"/>";
        private const string ChevronRightIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 6L8.59 7.41 13.17 12l-4.58 4.59L10 18l6-6z\"/>";

        [Inject] private IJSRuntime JS { get; set; } = null!;
        [Inject] private NavigationManager navMan { get; set; } = null!;

        [Parameter] public string Title { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to the localized resource text and is forwarded unchanged to every
        /// CalendarEventList this component renders.
        /// </summary>
        [Parameter] public string NoEventsMessage { get; set; } = Strings.NoCalendarEvents;
        [Parameter] public CalendarEventDMList Events { get; set; } = [];
        [Parameter] public bool ShowOnHomeScreen { get; set; }
        /// <summary>
        /// Only the horizontal home-screen layout passes ContainerWidth, to the scroll area.
        /// CardWidth reaches the list in both home-screen layouts but in neither non-home layout.
        /// </summary>
        [Parameter] public int ContainerWidth { get; set; } = 295;
        [Parameter] public int CardWidth { get; set; } = 295;
        [Parameter] public bool IsBusy { get; set; }
        /// <summary>
        /// Selects the bare mobile list only when ShowOnHomeScreen is false, and adds a 70px
        /// reserve to the computed max height. The horizontal home-screen choice reads
        /// LayoutViewModel.IsMobile instead of this parameter.
        /// </summary>
        [Parameter] public bool IsMobile { get; set; }

        /// <summary>
        /// Create a horizontal layout even on a non-mobile layout. More and more cases seem to need
        /// a horizontal think and horizontal container so instead of adding this everywhere we will
        /// hard code a division here.
        /// </summary>
        [Parameter]
        public bool ForceHorizontal { get; set; }

        /// <summary>
        /// Evaluated on every render, so a change in LayoutViewModel.IsMobile switches the
        /// home-screen layout on the next render without any parameter change.
        /// </summary>
        private bool Horizontal => ForceHorizontal || LayoutViewModel.IsMobile;

        /// <summary>
        /// Stays null until the reference capture in the horizontal home-screen layout runs. Only
        /// that layout's chevron buttons dereference it, and they can be clicked only after the
        /// render that sets it.
        /// </summary>
        private HorizontalScrollArea calendarEventsScrollArea = null!;
        /// <summary>
        /// Both flags start false, so the chevron buttons stay enabled until the scroll area's
        /// first OnScrollChanged report.
        /// </summary>
        private bool disableScrollLeft;
        private bool disableScrollRight;
        /// <summary>
        /// Queried through JavaScript after each render until it becomes true. Once true, it is
        /// never queried or reset again.
        /// </summary>
        private bool calendarEventsListVisible;
        /// <summary>
        /// Empty until the first measurement, so the container's first render has no height limits.
        /// </summary>
        private string eventsListStyle = string.Empty;
        /// <summary>
        /// Starts true so the first eligible render measures. It is cleared after each measurement
        /// and set again by breakpoint changes.
        /// </summary>
        private bool shouldRecalculateScrollableArea = true;

        /// <summary>
        /// Example: ShowOnHomeScreen false with IsMobile true gives the bare mobile list.
        /// ShowOnHomeScreen true with ForceHorizontal false on a non-mobile layout gives the
        /// vertical home-screen section, whatever IsMobile says. Each builder uses its own sequence
        /// range, so switching layouts replaces the tree instead of diffing unrelated nodes.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ShowOnHomeScreen)
            {
                if (Horizontal)
                {
                    BuildHorizontalHomeScreenSection(builder);
                }
                else
                {
                    BuildHomeScreenSection(builder);
                }
            }
            else if (IsMobile)
            {
                BuildMobileEventsList(builder);
            }
            else
            {
                BuildEventsList(builder);
            }
        }

        private void BuildHomeScreenSection(RenderTreeBuilder builder)
        {
            builder.OpenComponent<HomeScreenSection>(0);
            builder.AddComponentParameter(1, "IsBusy", IsBusy);
            builder.AddComponentParameter(2, "Title", Title);
            builder.AddComponentParameter(3, "HomeScreenContent", (RenderFragment)(content =>
            {
                content.OpenComponent<CalendarEventList>(4);
                content.AddComponentParameter(5, "Events", Events);
                content.AddComponentParameter(6, "NoEventsMessage", NoEventsMessage);
                content.AddComponentParameter(7, "ShowOnHomeScreen", true);
                content.AddComponentParameter(8, "CardWidth", CardWidth);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildHorizontalHomeScreenSection(RenderTreeBuilder builder)
        {
            builder.OpenComponent<HomeScreenSection>(9);
            builder.AddComponentParameter(10, "IsBusy", IsBusy);
            builder.AddComponentParameter(11, "Title", Title);
            // Both the section title and the scroll area's view-all link navigate to the meetings
            // page.
            builder.AddComponentParameter(12, "OnTitleClicked", EventCallback.Factory.Create(this, NavigateToMeetings));
            builder.AddComponentParameter(13, "ShowBackground", false);
            builder.AddComponentParameter(14, "TitleContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudStack>(15);
                title.AddComponentParameter(16, "Row", true);
                title.AddComponentParameter(17, "Spacing", 0);
                title.AddComponentParameter(18, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<MudIconButton>(19);
                    // The disabled states come from the last ScrollLimits report, so each button
                    // is disabled once the scroll area reports that its edge is reached.
                    buttons.AddComponentParameter(20, "Disabled", disableScrollLeft);
                    buttons.AddComponentParameter(21, "Icon", ChevronLeftIcon);
                    buttons.AddComponentParameter(22, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, async () => await calendarEventsScrollArea.ScrollAsync(false)));
                    buttons.CloseComponent();
                    buttons.AddMarkupContent(23, "\r\n                    ");
                    buttons.OpenComponent<MudIconButton>(24);
                    buttons.AddComponentParameter(25, "Disabled", disableScrollRight);
                    buttons.AddComponentParameter(26, "Icon", ChevronRightIcon);
                    buttons.AddComponentParameter(27, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, async () => await calendarEventsScrollArea.ScrollAsync(true)));
                    buttons.CloseComponent();
                }));
                title.CloseComponent();
            }));
            builder.AddComponentParameter(28, "HomeScreenContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudStack>(29);
                content.AddComponentParameter(30, "Style", "overflow: auto");
                content.AddComponentParameter(31, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<HorizontalScrollArea>(32);
                    stack.AddComponentParameter(33, "Id", BuildId("calendarEventsScrollArea"));
                    stack.AddComponentParameter(34, "ContainerWidth", ContainerWidth);
                    // This is a plain Action rather than an EventCallback, so Blazor does not
                    // re-render this component after it runs. That is why
                    // HandleHorizontalScrollChanged ends with InvokeStateHasChanged.
                    stack.AddComponentParameter(35, "OnScrollChanged", new Action<ScrollLimits>(HandleHorizontalScrollChanged));
                    stack.AddComponentParameter(36, "ShowViewAll", true);
                    stack.AddComponentParameter(37, "OnViewAllClicked", EventCallback.Factory.Create(this, NavigateToMeetings));
                    stack.AddComponentParameter(38, "ScrollAreaContent", (RenderFragment)(scrollArea =>
                    {
                        scrollArea.OpenComponent<CalendarEventList>(39);
                        scrollArea.AddComponentParameter(40, "Events", Events);
                        scrollArea.AddComponentParameter(41, "NoEventsMessage", NoEventsMessage);
                        scrollArea.AddComponentParameter(42, "ShowOnHomeScreen", true);
                        // Forces IsMobile and Row on for the cards inside the scroll area
                        // regardless of this component's IsMobile parameter, and turns
                        // descriptions off.
                        scrollArea.AddComponentParameter(43, "IsMobile", true);
                        scrollArea.AddComponentParameter(44, "Row", true);
                        scrollArea.AddComponentParameter(45, "ShowDescriptions", false);
                        scrollArea.AddComponentParameter(46, "CardWidth", CardWidth);
                        scrollArea.CloseComponent();
                    }));
                    // Captures the rendered scroll area instance so the chevron click handlers can
                    // call it.
                    stack.AddComponentReferenceCapture(47, reference => calendarEventsScrollArea = (HorizontalScrollArea)reference);
                    stack.CloseComponent();
                }));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildEventsList(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudContainer>(48);
            builder.AddComponentParameter(49, "id", BuildId("calendarEventsList"));
            builder.AddComponentParameter(50, "Class", "p-0");
            // Applies the computed height limits; BuildMobileEventsList applies the same style to
            // its own container.
            builder.AddComponentParameter(51, "Style", eventsListStyle);
            builder.AddComponentParameter(52, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<HomeScreenSection>(53);
                container.AddComponentParameter(54, "IsBusy", IsBusy);
                container.AddComponentParameter(55, "Title", Title);
                container.AddComponentParameter(56, "HomeScreenContent", (RenderFragment)(content =>
                {
                    // Unlike the home-screen layouts, this passes neither CardWidth nor
                    // ShowOnHomeScreen, so CalendarEventList's own defaults apply.
                    content.OpenComponent<CalendarEventList>(57);
                    content.AddComponentParameter(58, "Events", Events);
                    content.AddComponentParameter(59, "NoEventsMessage", NoEventsMessage);
                    content.CloseComponent();
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildMobileEventsList(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudContainer>(60);
            builder.AddComponentParameter(61, "id", BuildId("calendarEventsList"));
            builder.AddComponentParameter(62, "Class", "p-0");
            builder.AddComponentParameter(63, "Style", eventsListStyle);
            builder.AddComponentParameter(64, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<CalendarEventList>(65);
                container.AddComponentParameter(66, "Events", Events);
                container.AddComponentParameter(67, "NoEventsMessage", NoEventsMessage);
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void NavigateToMeetings()
        {
            navMan.NavigateTo(MeetingsPage);
        }

        protected override void OnInitialized()
        {
            InitializeTracking("calendar", "eventGroup");

            // Breakpoint changes reach HandleBreakpointChangedAsync, which invalidates the
            // measured height.
            StartProcessingBreakpointChanges(HandleBreakpointChangedAsync);
        }

        public new void Dispose()
        {
            base.Dispose();
        }

        // Compute css style to allow the inner events list to scroll but stay on screen.
        // Reference: https://stackoverflow.com/questions/59335333/make-div-scroll-to-the-end-of-the-page
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            // The home-screen layouts render no calendarEventsList container, so neither
            // JavaScript call is made for them.
            if (!ShowOnHomeScreen)
            {
                // Rechecks visibility after every render until the container is reported viewable;
                // a false result is retried on the next render.
                if (!calendarEventsListVisible)
                {
                    calendarEventsListVisible = await JS.InvokeAsync<bool>("IsDivViewable", BuildId("calendarEventsList"));
                }

                // The first render always measures, even when the container is not yet viewable.
                // Later renders measure only once it is viewable, and only while
                // shouldRecalculateScrollableArea is still set.
                if (firstRender || calendarEventsListVisible)
                {
                    await CalculateCalendarEventsListScrollArea();
                }
            }
        }

        /// <summary>
        /// The calendar list container must limit the height of child container so the each list can scroll accordingly.
        /// </summary>
        private async Task CalculateCalendarEventsListScrollArea()
        {
            if (shouldRecalculateScrollableArea)
            {
                // Measures the container's top offset through a page JavaScript function; the
                // result is used as pixels.
                var top = await JS.InvokeAsync<int>("GetTopOfElementById", BuildId("calendarEventsList"));
                // Example: top 120 with IsMobile true gives max-height calc(100dvh -
                // var(--mud-appbar-height) - 120px - 70px). With IsMobile false the last term is
                // 0px. min-height keeps at least 200px when little viewport remains, and
                // overflow-y scroll lets the list scroll inside the box.
                eventsListStyle = $"min-height: 200px; max-height: calc(100dvh - var(--mud-appbar-height) - {top}px - {(IsMobile ? "70" : "0")}px); overflow-y: scroll";
                // The style changed after rendering, so another render is needed to apply it.
                // Clearing the flag stops that render's OnAfterRenderAsync from measuring again
                // and looping.
                StateHasChanged();
                shouldRecalculateScrollableArea = false;
            }
        }

        /// <summary>
        /// Always marks the style stale. It is recomputed immediately only when the non-home
        /// container has already been seen as viewable; otherwise the next qualifying render
        /// recomputes it.
        /// </summary>
        private async Task HandleBreakpointChangedAsync()
        {
            shouldRecalculateScrollableArea = true;
            if (!ShowOnHomeScreen && calendarEventsListVisible)
            {
                await CalculateCalendarEventsListScrollArea();
            }
        }

        /// <summary>
        /// Copies the scroll area's edge flags into the button disable states used by the
        /// horizontal layout.
        /// </summary>
        private void HandleHorizontalScrollChanged(ScrollLimits scrollLimits)
        {
            disableScrollLeft = scrollLimits.Left;
            disableScrollRight = scrollLimits.Right;
            InvokeStateHasChanged();
        }
    }
}
