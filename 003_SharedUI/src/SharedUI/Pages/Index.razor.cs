/*
 * Builds the home page for users in the USER role: an AskIda input set for the home screen and the
 * action cards, then favorite contacts, upcoming events, open collections and the full collections
 * list, each shown only when its view-model flag allows. Once the wrapping div is rendered, size
 * tracking from the NowComponent base calls CalculateCardWidth. That method works out how many
 * cards fit per row and their width, and both numbers go to the widgets. Registered view-model
 * callbacks rerender on widget, calendar, event and author changes, and Dispose removes the same
 * set.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.SharedUI.Components.AskIda;
using Selrodex.UnifiedClient.SharedUI.Components.Calendar;
using Selrodex.UnifiedClient.SharedUI.Components.HomeScreen;
using Selrodex.UnifiedClient.SharedUI.Layouts;
using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Selrodex.UnifiedClient.SharedUI.Pages;

[Authorize]
[Route("/")]
[Layout(typeof(DefaultLayout))]
public class Index : NowComponent, IDisposable
{
    #region Properties

    [Inject] NavigationManager navMan { get; set; }
    [Inject] IIndexViewModel indexViewModel { get; set; }

    #endregion

    #region Delegates

    #endregion

    #region Fields

    /// <summary>
    /// Captured from the wrapping div only when the authorized content renders. While it is null,
    /// OnAfterRenderAsync starts no size tracking.
    /// </summary>
    private ElementReference? _container;
    /// <summary>
    /// Set by CalculateCardWidth from the tracked element's width. All three stay 0 until it first
    /// runs.
    /// </summary>
    private int _containerWidth;
    private int _cardWidth;
    private int _numCards;

    #endregion

    #region Constructor

    #endregion

    #region Methods

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleContent =>
        {
            titleContent.AddContent(2, WhiteLabelling.WhiteLabelling.AppName);
            titleContent.AddContent(3, " - ");
            titleContent.AddContent(4, Strings.Home);
        }));
        builder.CloseComponent();

        builder.OpenComponent<AuthorizeView>(6);
        builder.AddComponentParameter(7, "Roles", "USER");
        builder.AddAttribute(8, "Authorized", (RenderFragment<AuthenticationState>)(context => content =>
        {
            content.OpenElement(9, "div");
            content.AddAttribute(10, "b-6ispjwa4q0");
            // Fills _container after render, so it is available in OnAfterRenderAsync but not
            // during this build.
            content.AddElementReferenceCapture(11, value => _container = value);

            content.OpenComponent<AskIdaInput>(12);
            content.AddComponentParameter(13, "ForHomeScreen", true);
            content.CloseComponent();

            content.OpenComponent<HomeScreenActionCards>(15);
            content.CloseComponent();

            if (indexViewModel.ShowFavoriteContactsWidget)
            {
                content.OpenComponent<HomeScreenFavoriteContacts>(16);
                content.AddComponentParameter(17, "ContainerWidth", _containerWidth);
                content.AddComponentParameter(18, "CardWidth", _cardWidth);
                content.CloseComponent();
            }

            // The upcoming-events group needs both its widget flag and calendar support to be on.
            if (indexViewModel.ShowUpcomingEventsWidget && indexViewModel.IsCalendarEnabled)
            {
                content.OpenComponent<CalendarEventGroup>(19);
                content.AddComponentParameter(20, "Title", Strings.UpcomingEvents);
                content.AddComponentParameter(21, "NoEventsMessage", Strings.NoUpcomingCalendarEvents);
                content.AddComponentParameter(22, "ShowOnHomeScreen", true);
                content.AddComponentParameter(23, "Events", indexViewModel.Events);
                content.AddComponentParameter(24, "IsBusy", indexViewModel.IsCalendarBusy);
                content.AddComponentParameter(25, "ForceHorizontal", true);
                content.AddComponentParameter(26, "ContainerWidth", _containerWidth);
                content.AddComponentParameter(27, "CardWidth", _cardWidth);
                content.CloseComponent();
            }

            if (indexViewModel.ShowOpenCollectionsWidget)
            {
                content.OpenComponent<HomeScreenOpenCollections>(28);
                content.AddComponentParameter(29, "Authors", indexViewModel.Authors);
                content.AddComponentParameter(30, "ContainerWidth", _containerWidth);
                content.AddComponentParameter(31, "CardWidth", _cardWidth);
                content.CloseComponent();
            }

            // The full list takes the card width but not the container width, and is drawn without
            // a background.
            if (indexViewModel.ShowAllCollectionsWidget)
            {
                content.OpenComponent<HomeScreenCollectionsList>(32);
                content.AddComponentParameter(33, "Authors", indexViewModel.Authors);
                content.AddComponentParameter(34, "ShowBackground", false);
                content.AddComponentParameter(35, "CardWidth", _cardWidth);
                content.CloseComponent();
            }

            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    #region Lifecycle Methods

    protected override void OnInitialized()
	{
        InitializeTracking("pages", "index");

        // Each registration here has a matching removal in Dispose. Adding one without the other
        // leaves the view model calling into a disposed page.
        indexViewModel.RegisterPropertyChangedCallback(nameof(indexViewModel.ShowFavoriteContactsWidget), InvokeStateHasChanged);
        indexViewModel.RegisterPropertyChangedCallback(nameof(indexViewModel.ShowUpcomingEventsWidget), InvokeStateHasChanged);
        indexViewModel.RegisterPropertyChangedCallback(nameof(indexViewModel.ShowOpenCollectionsWidget), InvokeStateHasChanged);
        indexViewModel.RegisterPropertyChangedCallback(nameof(indexViewModel.ShowAllCollectionsWidget), InvokeStateHasChanged);
        indexViewModel.RegisterPropertyChangedCallback(nameof(indexViewModel.IsCalendarEnabled), InvokeStateHasChanged);
        indexViewModel.RegisterPropertyChangedCallback(nameof(indexViewModel.IsCalendarBusy), InvokeStateHasChanged);
        indexViewModel.RegisterPropertyChangedCallback(nameof(indexViewModel.Events), InvokeStateHasChanged);
        indexViewModel.RegisterPropertyChangedCallback(nameof(indexViewModel.Authors), InvokeStateHasChanged);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            if (_container is not null)
            {
                // Starts the inherited size tracking on the wrapping div, with CalculateCardWidth
                // as the callback. That callback reads the inherited ResizeElementRect. This is
                // done only on the first render.
                await StartProcessingSizeChangesAsync(_container.Value, CalculateCardWidth);
            }
        }
    }

    /// <summary>
    /// Declared with new to hide the base Dispose. Because Index lists IDisposable again, disposal
    /// through the interface reaches this method, which then calls base.Dispose so the base cleanup
    /// still runs.
    /// </summary>
    public new void Dispose()
    {
        indexViewModel.RemovePropertyChangedCallback(nameof(indexViewModel.ShowFavoriteContactsWidget), InvokeStateHasChanged);
        indexViewModel.RemovePropertyChangedCallback(nameof(indexViewModel.ShowUpcomingEventsWidget), InvokeStateHasChanged);
        indexViewModel.RemovePropertyChangedCallback(nameof(indexViewModel.ShowOpenCollectionsWidget), InvokeStateHasChanged);
        indexViewModel.RemovePropertyChangedCallback(nameof(indexViewModel.ShowAllCollectionsWidget), InvokeStateHasChanged);
        indexViewModel.RemovePropertyChangedCallback(nameof(indexViewModel.IsCalendarEnabled), InvokeStateHasChanged);
        indexViewModel.RemovePropertyChangedCallback(nameof(indexViewModel.IsCalendarBusy), InvokeStateHasChanged);
        indexViewModel.RemovePropertyChangedCallback(nameof(indexViewModel.Events), InvokeStateHasChanged);
        indexViewModel.RemovePropertyChangedCallback(nameof(indexViewModel.Authors), InvokeStateHasChanged);

        base.Dispose();
    }

    #endregion

    /// <summary>
    /// Finds the largest number of cards, separated by 16px gaps, that keeps each card at least 295
    /// wide. It raises the count until the width drops to 295 or below, then steps back if it fell
    /// under. Example: 1000 gives widths 1000, 492, 322, 238, so the count returns to 3 with width
    /// 322. 606 stops at 2 cards of exactly 295 and keeps them. 200 steps back to 0 cards, and the
    /// width falls back to 295.
    /// </summary>
    private void CalculateCardWidth()
    {
        _numCards = 0;
        _containerWidth = (int)ResizeElementRect.Width;
        do
        {
            _numCards++;
            _cardWidth = ((_containerWidth - ((_numCards - 1) * 16)) / _numCards);
        }
        while (_cardWidth > 295);
        if (_cardWidth < 295)
        {
            _numCards--;
        }
        // Recomputed because the loop left the width for the rejected count. With zero cards the
        // formula would divide by zero, so 295 is used instead.
        _cardWidth = _numCards > 0 ? ((_containerWidth - ((_numCards - 1) * 16)) / _numCards) : 295;
    }

    #endregion

}
