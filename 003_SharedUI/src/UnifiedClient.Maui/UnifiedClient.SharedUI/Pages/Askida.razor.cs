/*
 * A routed page, open only to authorized users in the USER role, that shows a chat tab and a
 * search tab and takes the active tab from the optional Tab route segment. BuildRenderTree builds
 * MudBlazor tabs by hand and cascades the page itself to its children under the name "AskIda".
 * OnParametersSet works out the tab and, when chat is active, arms a one-time send. After the
 * first render the current search term goes to the captured IdaChat component. Picking a tab
 * navigates to that tab's URL, so the route decides which tab is shown.
 */
using System;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.SharedUI.Components.Ida;
using Selrodex.UnifiedClient.SharedUI.Components.Search;
using Selrodex.UnifiedClient.SharedUI.Layouts;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Pages
{
    [Authorize]
    [Authorize(Roles = "USER")]
    [Route("/ida/{Tab?}")]
    [Layout(typeof(DefaultLayout))]
    public class AskIda : NowComponent, IDisposable
    {
        [Inject]
        private NavigationManager navigationManager { get; set; }

        [Inject]
        private IIdaChatViewModel chatViewModel { get; set; }

        [Inject]
        private ISearchViewModel searchViewModel { get; set; }

        [Parameter]
        public String Tab { get; set; } = string.Empty;
        /// <summary>
        /// OnParametersSet overwrites this starting value before the first render.
        /// </summary>
        private int _activeTabIndex = SearchTabIndex;

        private const int ChatTabIndex = 0;
        private const int SearchTabIndex = 1;
        /// <summary>
        /// Armed in OnParametersSet and cleared when the search term is sent; the send is only
        /// attempted after the first render, so it happens at most once per page instance.
        /// </summary>
        private bool _sendFirstMessageToChat;
        /// <summary>
        /// Set by the reference capture during rendering; stays null while IsIdaAvailable is false,
        /// because the component is then never rendered.
        /// </summary>
        private IdaChat _idaChat;

        private string ChatStyle
        {
            get
            {
                // Hides the chat tab header when chat is unavailable; the panel body is also left
                // out further down.
                if (!searchViewModel.IsIdaAvailable) return "display:none;";
                return string.Empty;
            }
        }

        /// <summary>
        /// The chat counts as busy whenever its send command reports that it cannot execute.
        /// </summary>
        private bool IsIdaBusy => !chatViewModel.SendChatMessageCommand.CanExecute(null);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Descendant components can receive this page as a cascading value named "AskIda".
            builder.OpenComponent<CascadingValue<AskIda>>(0);
            builder.AddComponentParameter(1, "Name", "AskIda");
            builder.AddComponentParameter(2, "Value", this);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(4, "div");
                content.AddAttribute(5, "class", "askIdaTabs");
                content.AddAttribute(6, "b-0bd2f5nw4d");
                content.OpenComponent<MudTabs>(7);
                // Keeps both panels rendered while the other tab is shown, so the chat component
                // and its captured reference live on across tab switches.
                content.AddComponentParameter(8, "KeepPanelsAlive", true);
                content.AddComponentParameter(9, "Rounded", true);
                content.AddComponentParameter(10, "Color", Color.Transparent);
                content.AddComponentParameter(11, "ApplyEffectsToContainer", true);
                content.AddComponentParameter(12, "PanelClass", "pa-6");
                content.AddComponentParameter(13, "ActivePanelIndex", _activeTabIndex);
                // A tab click does not set _activeTabIndex directly; it navigates instead, and the
                // new route value feeds back through OnParametersSet.
                content.AddComponentParameter(14, "ActivePanelIndexChanged", EventCallback.Factory.Create<int>(this, index => NavigateToPage(index)));
                content.AddComponentParameter(15, "ChildContent", (RenderFragment)(tabs =>
                {
                    tabs.OpenComponent<MudTabPanel>(16);
                    tabs.AddComponentParameter(17, "Text", Strings.Chat);
                    tabs.AddComponentParameter(18, "Style", ChatStyle);
                    tabs.AddComponentParameter(19, "ChildContent", (RenderFragment)(chatPanel =>
                    {
                        chatPanel.OpenComponent<MudStack>(20);
                        chatPanel.AddComponentParameter(21, "Style", "background-color: white;");
                        chatPanel.AddComponentParameter(22, "ChildContent", (RenderFragment)(chatStack =>
                        {
                            if (searchViewModel.IsIdaAvailable)
                            {
                                chatStack.OpenComponent<IdaChat>(23);
                                chatStack.AddComponentParameter(24, "ShowHeader", true);
                                // This capture is the only place _idaChat is assigned.
                                chatStack.AddComponentReferenceCapture(25, reference => _idaChat = (IdaChat)reference);
                                chatStack.CloseComponent();
                            }
                        }));
                        chatPanel.CloseComponent();
                    }));
                    tabs.CloseComponent();
                    tabs.AddMarkupContent(26, "\r\n            ");
                    tabs.OpenComponent<MudTabPanel>(27);
                    tabs.AddComponentParameter(28, "Text", Strings.Search);
                    tabs.AddComponentParameter(29, "ChildContent", (RenderFragment)(searchPanel =>
                    {
                        searchPanel.OpenComponent<MudStack>(30);
                        searchPanel.AddComponentParameter(31, "ChildContent", (RenderFragment)(searchStack =>
                        {
                            searchStack.OpenComponent<SearchChips>(32);
                            searchStack.CloseComponent();
                            searchStack.AddMarkupContent(33, "\r\n                    ");
                            searchStack.OpenComponent<SearchResults>(34);
                            searchStack.CloseComponent();
                        }));
                        searchPanel.CloseComponent();
                    }));
                    tabs.CloseComponent();
                }));
                content.CloseComponent();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("pages", "askIda");
            // Binds the page to the search view model it reads from while rendering.
            SetBindingContext(searchViewModel);
        }

        /// <summary>
        /// Hides the base Dispose with a public method that simply forwards to it.
        /// </summary>
        public new void Dispose() => base.Dispose();

        protected override void OnParametersSet()
        {
            // The match ignores case, and anything else falls back to chat: "/ida/Search" gives 1,
            // while "/ida" (Tab null or empty) and "/ida/other" give 0.
            _activeTabIndex = Tab?.ToLower() == "search" ? SearchTabIndex : ChatTabIndex;
            _sendFirstMessageToChat = _activeTabIndex == ChatTabIndex;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Waits for the first render, because the IdaChat reference only exists once the tree
            // has been rendered.
            if (firstRender)
                await SendMessageAsync();
        }

        private async Task SendMessageAsync()
        {
            // Sends only when chat is the active tab, the one-time flag is still set and the chat
            // component was actually rendered.
            if (_activeTabIndex == ChatTabIndex && _sendFirstMessageToChat && _idaChat != null)
            {
                // Cleared before the await, so a second call made during the send cannot send the
                // term again.
                _sendFirstMessageToChat = false;
                await _idaChat.SendMessageAsync(searchViewModel.SearchTerm);
            }
        }

        /// <summary>
        /// Hands the message to the chat view model's send command and awaits it.
        /// </summary>
        private async Task HandleSendMessageAsync(string msgToSend) => await chatViewModel.SendChatMessageCommand.ExecuteAsync(msgToSend);

        private void NavigateToPage(int index)
        {
            // we're already loaded up, no need to navigate
            if (index == _activeTabIndex) return;

            // For example, index 1 navigates to "/ida/search/", which sets Tab to "search" and so
            // makes index 1 active again through OnParametersSet.
            string url = index == ChatTabIndex ? "/ida/chat/" : "/ida/search/";
            navigationManager.NavigateTo(url);
        }
    }
}
