/*
 * Renders a list of calendar events through the generic Collection component with a spacing of 3,
 * laid out as a row or a column according to Row. Each event becomes a CalendarEventCard that
 * receives this component's display flags and CardWidth unchanged. An empty list shows
 * NoEventsMessage instead.
 */
using Resx = Selrodex.UnifiedClient.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.Resources;

namespace Selrodex.UnifiedClient.SharedUI.Components.Calendar
{
    public class CalendarEventList : NowComponent
    {
        [Parameter] public bool Row { get; set; }
        [Parameter] public string NoEventsMessage { get; set; } = Strings.NoCalendarEvents;
        [Parameter] public bool ShowOnHomeScreen { get; set; }
        [Parameter] public bool IsMobile { get; set; }
        [Parameter] public bool ShowDescriptions { get; set; } = true;
        [Parameter] public CalendarEventDMList Events { get; set; } = [];
        [Parameter] public int CardWidth { get; set; } = 295;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Collection<CalendarEventDM>>(0);
            builder.AddComponentParameter(1, "Items", Events);
            builder.AddComponentParameter(2, "Spacing", 3);
            builder.AddComponentParameter(3, "Row", Row);
            // The empty-state fragment uses sequence numbers 5–10 inside BuildNoEventsMessage, so
            // ItemTemplate starts at 11 to keep every sequence number in this component distinct.
            builder.AddComponentParameter(4, "EmptyResults", (RenderFragment)BuildNoEventsMessage);
            // The outer lambda receives one event and returns the fragment that renders its card.
            // ShowOnHomeScreen, IsMobile, ShowDescriptions and CardWidth are read each time a card
            // renders, so parent updates reach every card.
            builder.AddComponentParameter(11, "ItemTemplate", (RenderFragment<CalendarEventDM>)(calendarEvent => card =>
            {
                card.OpenComponent<CalendarEventCard>(12);
                card.AddComponentParameter(13, "Event", calendarEvent);
                card.AddComponentParameter(14, "ShowOnHomeScreen", ShowOnHomeScreen);
                card.AddComponentParameter(15, "IsMobile", IsMobile);
                card.AddComponentParameter(16, "ShowDescription", ShowDescriptions);
                card.AddComponentParameter(17, "CardWidth", CardWidth);
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildNoEventsMessage(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(5);
            builder.AddComponentParameter(6, "Class", "py-5");
            builder.AddComponentParameter(7, "Align", Align.Left);
            builder.AddComponentParameter(8, "Typo", Typo.body1);
            // Shows left-aligned body text with vertical padding. When the parent passes no
            // message, it uses the localized no-events string.
            builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(text => text.AddContent(10, NoEventsMessage)));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("calendar", "eventList");
        }
    }
}
