/*
 * Drives the search bar: the search view model's enabled and primary flags, the current page and
 * the mobile layout decide whether the bar acts as search or as Ask Ida, which icon and buttons
 * show, and where Enter or focus sends the user. Enter and mobile focus navigate through
 * LaunchPage, while desktop focus opens a results popover whose height is capped by the search
 * box's bottom edge, measured after each render. Location and chat-thread changes trigger
 * rerenders, and Dispose detaches the handlers that OnInitialized attached plus the notification
 * handler.
 */
using Blazor.Extensions.Canvas.Canvas2D;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.WhiteLabelling;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using MudBlazor;
using System.Diagnostics.CodeAnalysis;

namespace Selrodex.UnifiedClient.SharedUI.Components.Search
{
    public partial class SearchInput : NowComponent, IDisposable
    {
        #region Private Fields

        [Inject]
        private IJSRuntime JS { get; set; }
        [Inject]
        private NavigationManager navigationManager { get; set; }
        [Inject]
        private IIdaChatViewModel idaChatViewModel { get; set; }
        [Inject]
        private ISearchViewModel searchViewModel { get; set; }

        private AlertNotificationHelper notification = new AlertNotificationHelper();
        /// <summary>
        /// Pixel offset of the search box's bottom edge, refreshed in OnAfterRenderAsync and used
        /// only to size the popover.
        /// </summary>
        private int SearchBarBottom;

        private const string SearchIconSvg = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";
        private const string SendIconSvg = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M2.01 21L23 12 2.01 3 2 10l15 2-15 2z\"/>";

        #endregion


        #region Public Properties
        [Parameter]
        public EventCallback OnOpen { get; set; }

        [Parameter]
        public bool ForHomeScreen { get; set; } = false;

        /// <summary>
        /// For example, a viewport height of 100vh and SearchBarBottom 64 give "max-height:
        /// calc(100vh - 15px - 64px)", so the popover stops 15px above the viewport's bottom.
        /// </summary>
        private string PopoverStyle => $"max-height: calc({LayoutViewModel.ViewportHeightStr} - 15px - {SearchBarBottom}px)";
        private bool PopoverOpened { get; set; } = false;
        /// <summary>
        /// A null helper counts as no visible notification, so the popover is empty only when there
        /// is neither a notification nor a result.
        /// </summary>
        private bool IsEmpty => !(notification?.Visible ?? false) && !searchViewModel.HasResults;
        private bool IsOnAskIdaChatPage => navigationManager.IsOnPage("/ida/chat/");
        private bool IsOnAskIdaSearchPage => navigationManager.IsOnPage("/ida/search/");
        private bool IsOnHomePage => navigationManager.IsOnHomePage();

        private bool ShowPopover => !IsOnAskIdaSearchPage && !IsEmpty;
        /// <summary>
        /// The ternary binds more loosely than ||, so on mobile away from the home page this is
        /// always false. Otherwise Ida must be enabled and either search disabled or Ida primary,
        /// and the Ask Ida search page is excluded.
        /// </summary>
        private bool ShowIdaImage => !LayoutViewModel.IsMobile || IsOnHomePage ? ((searchViewModel.IsIdaEnabledInSearchBar) && (!searchViewModel.IsSearchEnabledInSearchBar || searchViewModel.IsIdaPrimaryInSearchBar)) && !IsOnAskIdaSearchPage : false;
        /// <summary>
        /// Mirrors ShowIdaImage for the search case, except that the Ask Ida search page always
        /// shows the search icon, even on mobile.
        /// </summary>
        private bool ShowSearchIcon => ((!LayoutViewModel.IsMobile || IsOnHomePage) && (searchViewModel.IsSearchEnabledInSearchBar) && (!searchViewModel.IsIdaEnabledInSearchBar || !searchViewModel.IsIdaPrimaryInSearchBar)) || IsOnAskIdaSearchPage;
        private bool ShowSearchButton => ForHomeScreen && searchViewModel.IsSearchEnabledInSearchBar && searchViewModel.IsIdaEnabledInSearchBar;
        private bool ShowChatButton => ForHomeScreen && searchViewModel.IsIdaEnabledInSearchBar && (!searchViewModel.IsSearchEnabledInSearchBar || searchViewModel.IsIdaPrimaryInSearchBar);

        private string PlaceHolderValue => ShowIdaImage ? Strings.AskIda : Strings.Search;
        private bool IsIdaChatUnavailable => !idaChatViewModel.SendChatMessageCommand.CanExecute(null);

        #endregion


        #region Private Properties and Methods
        private void OpenPopover()
        {
            PopoverOpened = true;
        }

        private void ClosePopover()
        {
            PopoverOpened = false;
        }

        /// <summary>
        /// Empty parts still add separators: off the home screen without Ida this yields
        /// "searchbar-container  noIda".
        /// </summary>
        private string SearchContainerClass => string.Join(" ",
                   "searchbar-container",
                    ForHomeScreen ? "searchbar-container-homescreen mb-8" : "",
                searchViewModel.IsIdaAvailable ? "" : "noIda"
            );

        /// <summary>
        /// The home screen always uses the blue icon; elsewhere a light app bar text colour
        /// (lightness 0.5 or more, e.g. 0.8) picks the white icon and a darker one picks gray.
        /// </summary>
        private string IdaImageSrc => ForHomeScreen ? "_content/Selrodex.UnifiedClient.SharedUI/images/IdaBlueIcon.svg" : (WhiteLabelling.WhiteLabelling.AppBarTextColor.L >= 0.5 ? "_content/Selrodex.UnifiedClient.SharedUI/images/IdaWhiteIcon.svg" : "_content/Selrodex.UnifiedClient.SharedUI/images/IdaGrayIcon.svg");

        private int IdaImageHeight => ForHomeScreen ? 32 : 24;
        private int IdaButtonImageHeight => ForHomeScreen ? 24 : 20;

        private string IdaIcon => $"<image width=\"{IdaButtonImageHeight}\" height=\"{IdaButtonImageHeight}\" xlink:href=\"{IdaImageSrc}\" />";
        private Size IconSize => Size.Medium;
        /// <summary>
        /// Set on every key down and true only when that key was Enter.
        /// </summary>
        private bool keyDownHandled = false;

        private string IdaImageClass => ForHomeScreen ? "pl-3 pr-2" : "pl-0 pr-2";
        #endregion

        #region Lifecycle Methods
        protected override void OnInitialized()
        {
            InitializeTracking("search", "input");
            SetBindingContext(searchViewModel);
            this.StartProcessingBreakpointChanges();
            this.StartProcessingViewportSizeChanges();
            navigationManager.LocationChanged += HandleLocationChanged;
            idaChatViewModel.RegisterPropertyChangedCallback(nameof(IIdaChatViewModel.ChatThreadId), OnIdaChatThreadIdChanged);
        }
        public void Dispose()
        {
            if (notification != null)
            {
                // Detaches the alert helper from the view model's notification event.
                searchViewModel.NotificationRaised -= notification.NotificationRaisedHandler;
            }
            navigationManager.LocationChanged -= HandleLocationChanged;
            idaChatViewModel.RemovePropertyChangedCallback(nameof(IIdaChatViewModel.ChatThreadId), OnIdaChatThreadIdChanged);
            base.Dispose();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!IsOnAskIdaChatPage)
            {
                // Skipped on the Ask Ida chat page, where SearchBarBottom keeps its last measured
                // value.
                var searchBarBottom = await JS.InvokeAsync<int>("GetBottomOfElementById", BuildId("searchBox"));
                SearchBarBottom = searchBarBottom;
            }


            await base.OnAfterRenderAsync(firstRender);
            if (firstRender)
            {
                // Runs only on the first render because the attribute removal and initial focus
                // need the element to exist once.
                await JS.InvokeVoidAsync("RemoveAttributeFromElement", BuildId("searchBox"), "inputmode");
                if(IsOnAskIdaSearchPage && string.IsNullOrEmpty(searchViewModel.SearchTerm))
                {
                    await SetSearchBarFocusAsync(true);
                }
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// When the popover is open, reapplies the focus rules, so a switch to the mobile layout
        /// moves the user to the search page.
        /// </summary>
        private void HandleBreakpointChanged()
        {
            if (PopoverOpened)
            {
                HandleSearchBarFocusChanged();
            }
        }

        private async Task KeyDownHandlerAsync(KeyboardEventArgs e)
        {
            keyDownHandled = e.Code == "Enter" || e.Code == "NumpadEnter" || e.Key == "Enter";
            if (keyDownHandled && !IsOnAskIdaSearchPage)
            {
                await SetSearchBarFocusAsync(false);
                // Off the home page Enter always goes to search. On the home page it goes to
                // search only when search is enabled and Ida is disabled or not primary; e.g. with
                // both enabled and Ida primary it goes to /ida/chat/.
                LaunchPage((!IsOnHomePage || (searchViewModel.IsSearchEnabledInSearchBar && (!searchViewModel.IsIdaEnabledInSearchBar || !searchViewModel.IsIdaPrimaryInSearchBar))) ? "/ida/search/" : "/ida/chat/");
            }
        }

        private void HandleSearchBarFocusChanged()
        {

            // On the home page focusing the bar neither opens the popover nor navigates.
            if (IsOnHomePage)
            {
                return;
            }

            if (LayoutViewModel.IsMobile)
            {
                LaunchPage("/ida/search/");
            }
            else
            {
                OpenPopover();
            }
        }

        private async Task SetSearchBarFocusAsync(bool focus)
        {
            await JS.InvokeVoidAsync("SetFocusForElement", BuildId("searchBox"), focus);
        }
        private void LaunchPage(string path)
        {
            // Closing first keeps the popover from staying open over the new page, and OnOpen then
            // tells the parent a page was launched.
            ClosePopover();
            navigationManager.NavigateTo($"{path}", forceLoad: false);
            OnOpen.InvokeAsync();
        }

        private void OnIdaChatThreadIdChanged()
        {
            InvokeStateHasChanged();
        }

        private async void HandleLocationChanged(object? sender, Microsoft.AspNetCore.Components.Routing.LocationChangedEventArgs e)
        {
            // Rerenders because the page-dependent properties change with the location, then
            // refocuses the empty bar on the Ask Ida search page as the first render does.
            InvokeStateHasChanged();
            if (IsOnAskIdaSearchPage && string.IsNullOrEmpty(searchViewModel.SearchTerm))
            {
                await SetSearchBarFocusAsync(true);
            }
        }
        #endregion
    }
}
