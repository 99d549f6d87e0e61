/*
 * Base class for the navigation menu component. It provides injected drawer, dialog and navigation
 * services, and remembers the selected link together with the one selected before it. After base
 * initialization it re-renders whenever the menu view model raises NotificationRaised. Its click
 * handlers toggle the contacts and chat-list drawers so that at most one of them is open through
 * these paths, and they open a native page.
 */
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Shared;
public class NavMenuBase : NowComponent
{
    [Inject]
    protected IDrawerManager drawerManager { get; set; } = default!;

    [Inject]
    protected INavMenuViewModel navMenuViewModel { get; set; } = default!;

    private NOWNavLink _selectedLink;

    [Inject]
    protected IDialogService dialogService { get; set; } = default!;

    [Inject]
    protected INavigationService navService { get; set; } = default!;

    [Inject]
    protected NavigationManager navMan { get; set; } = default!;


    /// <summary>
    /// Each assignment moves the old value into PreviousLink, so assigning the same link twice
    /// leaves both properties pointing to that link.
    /// </summary>
    protected NOWNavLink SelectedLink
    {
        get => _selectedLink;
        set
        {
            PreviousLink = _selectedLink;
            _selectedLink = value;
        }
    }

    protected NOWNavLink PreviousLink { get; set; }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        navMenuViewModel.NotificationRaised += (args) =>
        {
            InvokeStateHasChanged();
        };
    }

    protected virtual async Task OnContactsClickedAsync()
    {
        // The state is read before CloseOpenDrawersAsync. Read afterwards it would always be
        // closed, and a second click would reopen the drawer instead of leaving it closed.
        bool contactsDrawerShouldOpen = !drawerManager.ContactsDrawerOpen;
        await drawerManager.CloseOpenDrawersAsync();
        if (contactsDrawerShouldOpen)
        {
            drawerManager.OpenContactsDrawer();
        }
    }

    protected virtual async Task OnChatsClickedAsync()
    {
        // The same toggle applies here: an open chat list is closed and stays closed, and a closed
        // one opens after any other drawer has been closed.
        bool chatListDrawerShouldOpen = !drawerManager.ChatListDrawerOpen;
        await drawerManager.CloseOpenDrawersAsync();
        if (chatListDrawerShouldOpen)
        {
            await drawerManager.OpenChatListDrawerAsync();
        }
    }

    protected virtual void OnMeasurementToolClicked()
    {
        navService.NavigateToNativePage("BaseARPage");
    }
}
