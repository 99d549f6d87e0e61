/*
 * Builds the top application bar in code as one horizontal row. The row has a start group with the
 * nav-drawer toggle, the logo or a back button, and the custom settings label. Next come a growing
 * middle area that may hold the knowledge collection chip, optional call status icons and a full
 * search input, and an end group with upload status and a collapsed search button. A
 * CallOptionsDrawer follows the row. Each visibility flag is a computed property re-read on every
 * render from the injected app bar view model, the layout's mobile flag and the current URL, so
 * OnInitialized subscribes to LocationChanged to re-render on navigation and Dispose removes that
 * handler. OnAskIdaOpen records the page a search started from, and NavigateAway returns there
 * when leaving the search page.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.SharedUI.Components.AskIda;
using Selrodex.UnifiedClient.SharedUI.Components.Call.Settings;
using Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;
using Selrodex.UnifiedClient.SharedUI.Components.CallRecording;
using Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Shared
{
    public class AppBar : NowComponent, IDisposable
    {
        /// <summary>
        /// Mirrors the parent's drawer state; ToggleNavDrawerOpen flips this local copy and reports
        /// the new value back through OnNavDrawerOpenChanged, forming a two-way binding pair.
        /// </summary>
        [Parameter]
        public bool NavDrawerOpen { get; set; }

        [Parameter]
        public EventCallback<bool> OnNavDrawerOpenChanged { get; set; }

        [Inject]
        IActivityMonitor activityMonitor { get; set; }

        [Inject]
        IDrawerManager drawerManager { get; set; }

        [Inject]
        private IAppBarViewModel appBarViewModel { get; set; } = default!;

        [Inject]
        private NavigationManager navManager { get; set; } = default!;

        /// <summary>
        /// Holds the Uri recorded by OnAskIdaOpen and stays empty until a search is opened from
        /// some other page.
        /// </summary>
        private string _navigatedFromPage = string.Empty;

        private CallOptionsDrawer _callOptionsDrawer = default!;

        /// <summary>
        /// True only while a call is active and the layout is mobile; it feeds _showCallDetails.
        /// </summary>
        private bool _isCallActiveOnSmallScreen => appBarViewModel.IsCallActive && LayoutViewModel.IsMobile;
        private bool IsOnIdaSearchPage => navManager.IsOnPage("/ida/search/");
        private bool IsOnAskIdaChatPage => navManager.IsOnPage("/ida/chat/");
        private bool IsOnCallPage => navManager.IsOnPage("/call");
        private bool IsOnCapturePage => navManager.IsOnPage("/capture");
        /// <summary>
        /// Reads KnowledgeCollectionId from the view model on every evaluation, so the match
        /// follows the current collection.
        /// </summary>
        private bool IsOnCapturePageWithCollection => navManager.IsOnPage($"/capture/{appBarViewModel.KnowledgeCollectionId}");
        private bool IsOnHomePage => navManager.IsOnHomePage();

        private bool _showNavButton => !LayoutViewModel.IsMobile && !appBarViewModel.IsGuest;
        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this reads as (mobile and on the call page) or
        /// on the search page or on the chat page, and then requires a non-guest user; for example,
        /// a desktop user on /ida/chat/ gets the back button and, through _showLogo, no logo.
        /// </summary>
        private bool _showBackButton => (LayoutViewModel.IsMobile && IsOnCallPage || IsOnIdaSearchPage || IsOnAskIdaChatPage) && !appBarViewModel.IsGuest;
        private bool _showLogo => !_showBackButton;
        /// <summary>
        /// On desktop the bar shows everywhere except the home and chat pages, while on mobile it
        /// shows only on the search page. For a mobile user on /call this is false, so
        /// _showSearchButton becomes true for a non-guest and the collapsed input takes its place;
        /// the bar and the button never show together.
        /// </summary>
        private bool _showSearchBar => !IsOnHomePage && (IsOnIdaSearchPage || !LayoutViewModel.IsMobile) && !IsOnAskIdaChatPage && !appBarViewModel.IsGuest;
        private bool _showSearchButton => !IsOnHomePage && !_showSearchBar && !appBarViewModel.IsGuest;
        private bool _showCallDetails => _isCallActiveOnSmallScreen && IsOnCallPage;
        /// <summary>
        /// The chip appears only on mobile, because on wider layouts these flags keep it out of the
        /// middle area.
        /// </summary>
        private bool _showCollectionChip => LayoutViewModel.IsMobile && (IsOnCallPage || IsOnCapturePage || IsOnCapturePageWithCollection) && !appBarViewModel.IsGuest;
        private bool _allowNavigateHome => !appBarViewModel.IsGuest;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "Row", true);
            builder.AddComponentParameter(2, "Class", "w-100");
            builder.AddComponentParameter(3, "Spacing", 0);
            builder.AddComponentParameter(4, "AlignItems", AlignItems.Center);
            builder.AddComponentParameter(5, "Justify", Justify.SpaceBetween);
            // The sequence numbers are fixed literals tied to source position, which Blazor's diff
            // uses to match nodes between renders; keep each one unique and unchanged when editing
            // branches.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(bar =>
            {
                bar.OpenComponent<MudStack>(7);
                bar.AddComponentParameter(8, "Row", true);
                bar.AddComponentParameter(9, "Spacing", 0);
                bar.AddComponentParameter(10, "AlignItems", AlignItems.Center);
                bar.AddComponentParameter(11, "Justify", Justify.FlexStart);
                bar.AddAttribute(12, "ChildContent", (RenderFragment)(start =>
                {
                    if (_showNavButton)
                    {
                        start.OpenComponent<MudToggleIconButton>(13);
                        start.AddComponentParameter(14, "id", BuildId("navDrawerBtn"));
                        start.AddComponentParameter(15, "Class", "py-0");
                        start.AddComponentParameter(16, "Toggled", NavDrawerOpen);
                        start.AddComponentParameter(17, "ToggledChanged", EventCallback.Factory.Create<bool>(this, ToggleNavDrawerOpen));
                        start.AddComponentParameter(18, "Edge", Edge.Start);
                        start.AddComponentParameter(19, "Icon", Icons.Material.Filled.Menu);
                        start.AddComponentParameter(20, "Color", Color.Inherit);
                        start.AddComponentParameter(21, "ToggledIcon", Icons.Material.Filled.Close);
                        start.AddComponentParameter(22, "ToggledColor", Color.Inherit);
                        start.CloseComponent();
                    }

                    if (_showLogo)
                    {
                        start.OpenComponent<Logo>(23);
                        start.AddComponentParameter(24, "AllowNavigateHome", _allowNavigateHome);
                        start.CloseComponent();
                    }

                    if (_showBackButton)
                    {
                        start.OpenComponent<MudIconButton>(25);
                        start.AddComponentParameter(26, "Size", Size.Medium);
                        start.AddComponentParameter(27, "Icon", Icons.Material.Filled.ArrowBack);
                        start.AddComponentParameter(28, "Style", "color: var(--mud-palette-primary-text)");
                        start.AddComponentParameter(29, "Variant", Variant.Text);
                        start.AddComponentParameter(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateAway()));
                        start.CloseComponent();
                    }

                    start.OpenComponent<CustomAppSettingsLabel>(31);
                    start.CloseComponent();
                }));
                bar.CloseComponent();

                // This div grows to fill the middle even without the chip, which keeps the end
                // group pinned right; min-width: 0 lets the flex item shrink below its content
                // width so a long chip cannot widen the row.
                bar.OpenElement(33, "div");
                bar.AddAttribute(34, "style", "min-width: 0;");
                bar.AddAttribute(35, "class", "flex-grow-1");
                if (_showCollectionChip)
                {
                    bar.OpenComponent<KnowledgeCollectionChip>(36);
                    bar.AddComponentParameter(37, "ExistingCollectionId", appBarViewModel.KnowledgeCollectionId);
                    bar.AddComponentParameter(38, "InAppBar", true);
                    bar.CloseComponent();
                }
                bar.CloseElement();

                if (_showCallDetails)
                {
                    bar.OpenComponent<MudStack>(39);
                    bar.AddComponentParameter(40, "Row", true);
                    bar.AddComponentParameter(41, "Spacing", 1);
                    bar.AddAttribute(42, "ChildContent", (RenderFragment)(details =>
                    {
                        details.OpenComponent<CallTranscriptionStatusIcon>(43);
                        details.AddComponentParameter(44, "InAppBar", true);
                        details.CloseComponent();

                        details.OpenComponent<CallRecordingStatusIcon>(46);
                        details.CloseComponent();
                    }));
                    bar.CloseComponent();
                }

                if (_showSearchBar)
                {
                    bar.OpenComponent<AskIdaInput>(47);
                    bar.AddComponentParameter(48, "OnOpen", EventCallback.Factory.Create(this, OnAskIdaOpen));
                    bar.CloseComponent();
                }

                bar.OpenComponent<MudStack>(49);
                bar.AddComponentParameter(50, "Row", true);
                bar.AddComponentParameter(51, "Spacing", 0);
                bar.AddComponentParameter(52, "AlignItems", AlignItems.Center);
                bar.AddComponentParameter(53, "Justify", Justify.FlexEnd);
                bar.AddComponentParameter(54, "Class", "mr-3");
                bar.AddAttribute(55, "ChildContent", (RenderFragment)(end =>
                {
                    end.OpenComponent<UploadStatus>(56);
                    end.CloseComponent();

                    if (_showSearchButton)
                    {
                        end.OpenComponent<AskIdaInput>(57);
                        end.AddComponentParameter(58, "Collapsed", true);
                        end.AddComponentParameter(59, "OnOpen", EventCallback.Factory.Create(this, OnAskIdaOpen));
                        end.CloseComponent();
                    }
                }));
                bar.CloseComponent();
            }));
            builder.CloseComponent();

            // The drawer sits outside the MudStack, so it takes no part in the row's flex layout.
            builder.OpenComponent<CallOptionsDrawer>(61);
            // The reference is assigned during rendering, so the field remains default until the
            // first render has run.
            builder.AddComponentReferenceCapture(62, value => _callOptionsDrawer = (CallOptionsDrawer)value);
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("shared", "appbar");
            SetBindingContext(appBarViewModel);
            StartProcessingBreakpointChanges();
            // NavigationManager outlives this component, so the handler must be removed in Dispose
            // to stop further callbacks into a disposed component.
            navManager.LocationChanged += HandleLocationChanged;
        }
        public void Dispose()
        {
            navManager.LocationChanged -= HandleLocationChanged;
            base.Dispose();
        }

        void OnAskIdaOpen()
        {
            // Opening search while already on the search or chat page leaves the recorded page
            // alone, so the back button still returns to where the search flow began and not to
            // the search page itself.
            if (IsOnAskIdaChatPage || IsOnIdaSearchPage)
                return;

            _navigatedFromPage = navManager.Uri;
        }

        private void ToggleNavDrawerOpen()
        {
            // Flipping the local value keeps the toggle's icon in step right away, and the parent
            // then receives the same value.
            NavDrawerOpen = !NavDrawerOpen;
            OnNavDrawerOpenChanged.InvokeAsync(NavDrawerOpen);
        }

        protected void NavigateAway()
        {
            // From the search page this returns to the recorded page, while from the chat page or
            // the mobile call page it goes to the root. Both calls use forceLoad false and replace
            // false, so navigation stays client-side and adds a history entry.
            if (navManager.IsOnPage("/ida/search/"))
                navManager.NavigateTo(_navigatedFromPage, false, false);
            else
                navManager.NavigateTo("/", false, false);
        }

        void HandleLocationChanged(object? sender, LocationChangedEventArgs e)
        {
            // Re-rendering re-evaluates the URL-based flags against the new location.
            StateHasChanged();
        }
    }
}
