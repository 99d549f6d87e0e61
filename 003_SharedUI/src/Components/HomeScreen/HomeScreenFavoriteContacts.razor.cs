/*
 * Shows favourite contacts as cards of up to two in a horizontally scrolled area. The area's
 * scroll limits are stored as flags that enable or disable the arrows. Changes to the favourites
 * or their loading state in the index view model re-render the component. After the first render
 * it listens for completed contact commands: these close the contacts drawer and, for a new chat,
 * open a chat drawer on mobile or go to the chat page otherwise.
 */
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Selrodex.UnifiedClient.SharedUI.Components.HomeScreen;

public partial class HomeScreenFavoriteContacts : NowComponent, IDisposable
{
    /// <summary>
    /// Grouping size used by GetCards: five favourites give the cards [0,1], [2,3] and [4].
    /// </summary>
    private const int FavoritesPerCard = 2;

    private HorizontalScrollArea? _scrollArea;
    /// <summary>
    /// Set from ScrollLimits.Left and Right in HandleHorizontalScrollChanged.
    /// </summary>
    private bool _disableScrollLeft;
    private bool _disableScrollRight;
    /// <summary>
    /// Rebuilt from scratch on every GetCards call, so no card from an earlier call remains.
    /// </summary>
    private readonly List<List<ContactDM>> _cards = new();

#pragma warning disable CS8618, CS9264
    [Inject]
    NavigationManager navMan { get; set; }

    [Inject]
    IDrawerManager drawerManager { get; set; }

    [Inject]
    IIndexViewModel indexViewModel { get; set; }

    [Parameter, EditorRequired]
    public int ContainerWidth { get; set; }

    [Parameter, EditorRequired]
    public int CardWidth { get; set; }
#pragma warning restore CS8618, CS9264

    protected override void OnInitialized()
    {
        InitializeTracking("home", "favorites");

        StartProcessingBreakpointChanges(); // ensure this page responds to breakpoint changes

        indexViewModel.RegisterPropertyChangedCallback(nameof(indexViewModel.IsLoadingFavorites), InvokeStateHasChanged);
        indexViewModel.RegisterPropertyChangedCallback(nameof(indexViewModel.Favorites), InvokeStateHasChanged);
    }

    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            // Subscribing only on the first render attaches the handler once; Dispose unsubscribes
            // it.
            indexViewModel.CommandCompletedEvent += HandleCommandCompletedEvent;
        }
    }

    public new void Dispose()
    {
        indexViewModel.RemovePropertyChangedCallback(nameof(indexViewModel.IsLoadingFavorites), InvokeStateHasChanged);
        indexViewModel.RemovePropertyChangedCallback(nameof(indexViewModel.Favorites), InvokeStateHasChanged);
        indexViewModel.CommandCompletedEvent -= HandleCommandCompletedEvent;
        base.Dispose();
    }

    /// <summary>
    /// While favourites are still loading, or when the list is empty, the result is no cards.
    /// </summary>
    private void GetCards()
    {
        _cards.Clear();
        if (!indexViewModel.IsLoadingFavorites && indexViewModel.Favorites.Count > 0)
        {
            for (var i = 0; i < indexViewModel.Favorites.Count; i += FavoritesPerCard)
            {
                var listForThisCard = new List<ContactDM>();
                // Both bounds are checked so the last card is only partly filled when the count is
                // odd.
                for (var j = i; j < (i + FavoritesPerCard) && j < indexViewModel.Favorites.Count; j++)
                {
                    listForThisCard.Add(indexViewModel.Favorites[j]);
                }
                _cards.Add(listForThisCard);
            }
        }
    }

    private void HandleHorizontalScrollChanged(ScrollLimits scrollLimits)
    {
        _disableScrollLeft = scrollLimits.Left;
        _disableScrollRight = scrollLimits.Right;
        InvokeStateHasChanged();
    }

    public void HandleCommandCompletedEvent(object? sender, ContactActionEventArgs e)
    {
        // The contacts drawer closes for every action; only NewChat goes on to show a chat.
        drawerManager.CloseContactsDrawer();

        if (e.Action == ContactSelectorAction.NewChat)
        {
            // On mobile the chat opens in a drawer for the thread. On larger layouts it navigates
            // to /chat instead, and skips that when it is already on the chat page.
            if (LayoutViewModel.IsMobile)
            {
                drawerManager.OpenChatDrawer(e.ChatThreadId);
            }
            else if (!navMan.IsOnBasePage("/chat"))
            {
                navMan.NavigateTo("/chat");
            }
        }
    }
}
