/*
 * Renders the knowledge collections page for both routes. The collection shown comes from the URL
 * first, then the view model's selection, then, on desktop only, the first filtered collection. On
 * desktop it shows a header, a list column and a detail column, and their height is measured
 * through JavaScript after the first render and again on viewport changes. On mobile it shows
 * either the header and list or, once a collection id is in the URL, a full-width drawer holding
 * the detail. Selecting a collection from the list, a new collection or a privacy notification
 * stores the id in the view model and navigates to /collections/{id}, which sets the route
 * parameters again.
 */
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection;
using Selrodex.UnifiedClient.SharedUI.Layouts;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.JSInterop;
using MudBlazor;
using System;
using System.Linq;
using System.Threading.Tasks;
using KnowledgeCollectionComponent = Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.KnowledgeCollection;

namespace Selrodex.UnifiedClient.SharedUI.Pages
{
    [Authorize]
    [Authorize(Roles = "USER")]
    [Layout(typeof(DefaultLayout))]
    // Supporting /knowledgeCollection as an alias for /collections until we create a url redirect system.
    [Route("/collections/{CollectionIdInUrl?}/{SelectedKnowledgeItemId?}")]
    [Route("/knowledgeCollection/{CollectionIdInUrl?}/{SelectedKnowledgeItemId?}")]
    public class KnowledgeCollections : NowComponent, IDisposable
    {
        [Inject] private IJSRuntime JS { get; set; } = null!;
        [Inject] private NavigationManager navMan { get; set; } = null!;
        [Inject] private IKnowledgeCollectionDrawerManager kcDrawerManager { get; set; } = null!;
        [Inject] private IKnowledgeCollectionsViewModel viewModel { get; set; } = null!;
        /// <summary>
        /// Second route segment. It is cascaded to the detail component and appended to the URL
        /// when a collection is reselected in OnParametersSet.
        /// </summary>
        [Parameter] public string? SelectedKnowledgeItemId { get; set; }
        /// <summary>
        /// Null and empty both mean no collection in the URL, because every check here uses
        /// IsNullOrEmpty.
        /// </summary>
        [Parameter] public string? CollectionIdInUrl { get; set; } = string.Empty;
        
        /// <summary>
        /// The URL wins over the view model. For example, with CollectionIdInUrl "abc" and a view
        /// model selection of "xyz", this returns "abc".
        /// </summary>
        private string? SelectedCollectionId =>
            !string.IsNullOrEmpty(CollectionIdInUrl) ? CollectionIdInUrl : CollectionId;

        public string? CollectionId
        {
            // Pages initially load with no KnowledgeCollectionId so we should default to the first one.
            get
            { 
                // Returning null on mobile below lets the mobile view fall back to the list
                // instead of opening the first collection by itself.
                if(!string.IsNullOrEmpty(viewModel.SelectedKnowledgeCollectionId))
                    return viewModel.SelectedKnowledgeCollectionId;

                if (LayoutViewModel.IsMobile || !viewModel.FilteredKnowledgeCollections.Any())
                    return null;
                
                // Safe to index because the empty case returned null above.
                return viewModel.FilteredKnowledgeCollections[0].Id;
            }
        }
        /// <summary>
        /// Empty until CalculateHeightAsync runs, so both desktop columns start with no explicit
        /// height.
        /// </summary>
        private string _knowledgeCollectionsListHeight = string.Empty;
        /// <summary>
        /// Mirrors the list's loading state so the detail column can receive it as
        /// IsLoadingCollections.
        /// </summary>
        private bool _isLoading;

        /// <summary>
        /// The sequence numbers are fixed per call site so Blazor's diff can match frames between
        /// renders. Keep each one constant and unique when editing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (LayoutViewModel.IsMobile)
            {
                // This is null only on mobile when neither the URL nor the view model holds an id,
                // so this branch is the list-only mobile screen.
                if (SelectedCollectionId == null)
                {
                    builder.OpenComponent<KnowledgeCollectionsPageHeader>(0);
                    builder.AddComponentParameter(1, "OnNewCollectionClicked", EventCallback.Factory.Create(this, OnNewCollectionClicked));
                    builder.AddComponentParameter(2, "IsDisabled", viewModel.IsBusy);
                    builder.CloseComponent();
                    builder.OpenComponent<MudPaper>(4);
                    builder.AddComponentParameter(5, "Class", "rounded-t-lg p-3");
                    builder.AddComponentParameter(6, "Elevation", 0);
                    builder.AddAttribute(7, "ChildContent", (RenderFragment)(listBuilder =>
                    {
                        listBuilder.OpenComponent<KnowledgeCollectionsList>(8);
                        listBuilder.AddComponentParameter(9, "SelectedKnowledgeCollectionId", viewModel.SelectedKnowledgeCollectionId);
                        // Method group conversion to a callback cannot use the two-parameter
                        // overload, so this binds to the parameterless SelectCollection, which
                        // navigates using whatever the view model holds when the callback runs.
                        listBuilder.AddComponentParameter(10, "SelectedKnowledgeCollectionIdChanged", EventCallback.Factory.Create<string>(this, SelectCollection));
                        listBuilder.CloseComponent();
                    }));
                    builder.CloseComponent();
                    return;
                }

                // A 100% wide drawer with Breakpoint.Always covers the whole screen, so on mobile
                // the detail replaces the list.
                builder.OpenComponent<MudDrawer>(11);
                builder.AddComponentParameter(12, "Open", true);
                builder.AddComponentParameter(13, "Variant", DrawerVariant.Responsive);
                builder.AddComponentParameter(14, "Width", "100%");
                builder.AddComponentParameter(15, "Breakpoint", Breakpoint.Always);
                builder.AddComponentParameter(16, "ClipMode", DrawerClipMode.Always);
                builder.AddAttribute(17, "ChildContent", (RenderFragment)(drawerBuilder =>
                {
                    // While the view model is busy, a loader replaces the detail component
                    // entirely.
                    if (viewModel.IsBusy)
                    {
                        drawerBuilder.OpenComponent<IndeterminateLoader>(18);
                        drawerBuilder.CloseComponent();
                        return;
                    }

                    // Cascading the item id lets descendants of the detail component read it
                    // without passing it down as a parameter.
                    drawerBuilder.OpenComponent<CascadingValue<string>>(19);
                    drawerBuilder.AddComponentParameter(20, "Value", SelectedKnowledgeItemId);
                    drawerBuilder.AddComponentParameter(21, "ChildContent", (RenderFragment)(cascadeBuilder =>
                    {
                        cascadeBuilder.OpenComponent<MudPaper>(22);
                        cascadeBuilder.AddComponentParameter(23, "Class", "rounded-t-lg p-3");
                        cascadeBuilder.AddComponentParameter(24, "Elevation", 0);
                        cascadeBuilder.AddAttribute(25, "ChildContent", (RenderFragment)(paperBuilder =>
                        {
                            paperBuilder.OpenComponent<KnowledgeCollectionComponent>(26);
                            paperBuilder.AddComponentParameter(27, "CollectionId", SelectedCollectionId);
                            paperBuilder.AddComponentParameter(28, "IsMobile", true);
                            paperBuilder.CloseComponent();
                        }));
                        cascadeBuilder.CloseComponent();
                    }));
                    drawerBuilder.CloseComponent();
                }));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<KnowledgeCollectionsPageHeader>(29);
            builder.AddComponentParameter(30, "OnNewCollectionClicked", EventCallback.Factory.Create(this, OnNewCollectionClicked));
            builder.AddComponentParameter(31, "IsDisabled", viewModel.IsBusy);
            builder.CloseComponent();
            builder.OpenComponent<MudGrid>(32);
            builder.AddAttribute(33, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                gridBuilder.OpenComponent<MudItem>(34);
                gridBuilder.AddComponentParameter(35, "xs", 4);
                gridBuilder.AddAttribute(36, "ChildContent", (RenderFragment)(listItemBuilder =>
                {
                    listItemBuilder.OpenComponent<MudPaper>(37);
                    // CalculateHeightAsync looks up this same BuildId("collectionsList") element,
                    // so both names must stay in step.
                    listItemBuilder.AddComponentParameter(38, "id", BuildId("collectionsList"));
                    listItemBuilder.AddComponentParameter(39, "Class", "rounded-t-lg p-3");
                    listItemBuilder.AddComponentParameter(40, "Elevation", 0);
                    // Both columns use the same computed height, so the list and the detail line
                    // up.
                    listItemBuilder.AddComponentParameter(41, "Height", _knowledgeCollectionsListHeight);
                    listItemBuilder.AddAttribute(42, "ChildContent", (RenderFragment)(listBuilder =>
                    {
                        listBuilder.OpenComponent<KnowledgeCollectionsList>(43);
                        listBuilder.AddComponentParameter(44, "SelectedKnowledgeCollectionId", viewModel.SelectedKnowledgeCollectionId);
                        listBuilder.AddComponentParameter(45, "SelectedKnowledgeCollectionIdChanged", EventCallback.Factory.Create<string>(this, SelectCollection));
                        // Because the EventCallback is created with this page as the receiver,
                        // invoking it re-renders the page, and the detail then gets the new
                        // IsLoadingCollections value.
                        listBuilder.AddComponentParameter(46, "IsLoadingChanged", EventCallback.Factory.Create<bool>(this, (bool isLoading) => { _isLoading = isLoading; }));
                        listBuilder.CloseComponent();
                    }));
                    listItemBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<MudItem>(48);
                gridBuilder.AddComponentParameter(49, "xs", 8);
                gridBuilder.AddAttribute(50, "ChildContent", (RenderFragment)(detailItemBuilder =>
                {
                    detailItemBuilder.OpenComponent<MudPaper>(51);
                    detailItemBuilder.AddComponentParameter(52, "id", BuildId("knowledgeCollection"));
                    detailItemBuilder.AddComponentParameter(53, "Class", "rounded-t-lg p-3");
                    detailItemBuilder.AddComponentParameter(54, "Elevation", 0);
                    detailItemBuilder.AddComponentParameter(55, "Height", _knowledgeCollectionsListHeight);
                    detailItemBuilder.AddComponentParameter(56, "Style", "overflow: auto");
                    detailItemBuilder.AddAttribute(57, "ChildContent", (RenderFragment)(paperBuilder =>
                    {
                        if (viewModel.IsBusy)
                        {
                            paperBuilder.OpenComponent<IndeterminateLoader>(58);
                            paperBuilder.CloseComponent();
                            return;
                        }

                        paperBuilder.OpenComponent<CascadingValue<string>>(59);
                        paperBuilder.AddComponentParameter(60, "Value", SelectedKnowledgeItemId);
                        paperBuilder.AddComponentParameter(61, "ChildContent", (RenderFragment)(cascadeBuilder =>
                        {
                            cascadeBuilder.OpenComponent<KnowledgeCollectionComponent>(62);
                            cascadeBuilder.AddComponentParameter(63, "CollectionId", SelectedCollectionId);
                            cascadeBuilder.AddComponentParameter(64, "IsLoadingCollections", _isLoading);
                            cascadeBuilder.CloseComponent();
                        }));
                        paperBuilder.CloseComponent();
                    }));
                    detailItemBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("pages", new[] { "collections" });

            SetBindingContext(viewModel);
            StartProcessingBreakpointChanges();
            // Passing CalculateHeightAsync here recomputes the column height whenever the viewport
            // size changes, not only after the first render.
            StartProcessingViewportSizeChanges(CalculateHeightAsync);
            
            // These handlers are attached to injected services and must be removed in Dispose, or
            // the services keep calling into a discarded page.
            navMan.LocationChanged += OnLocationChanged;
            viewModel.NotificationRaised += HandleKCNotification;
            viewModel.CreateNewCollectionInvoked += CreateNewCollectionInvokedEventHandler;
        }

        /// <summary>
        /// The class lists IDisposable itself, so calls through the interface reach this method
        /// even though it hides the base Dispose with new. It unsubscribes first and then lets the
        /// base clean up.
        /// </summary>
        public new void Dispose()
        {
            navMan.LocationChanged -= OnLocationChanged;
            viewModel.NotificationRaised -= HandleKCNotification;
            viewModel.CreateNewCollectionInvoked -= CreateNewCollectionInvokedEventHandler;
            base.Dispose();
        }

        protected override void OnParametersSet()
        {
            // On desktop, any resolved id triggers navigation, including the first-collection
            // default, so opening /collections moves to /collections/{firstId}. On mobile, it
            // triggers only when the id came from the URL, so a bare /collections keeps showing
            // the list.
            if ((!LayoutViewModel.IsMobile && !string.IsNullOrEmpty(SelectedCollectionId)) ||
                (LayoutViewModel.IsMobile && 
                 !string.IsNullOrEmpty(SelectedCollectionId) && 
                 !string.IsNullOrEmpty(CollectionIdInUrl) && 
                 SelectedCollectionId == CollectionIdInUrl))
            {
                // Navigation always goes to /collections/..., so a visit through the
                // /knowledgeCollection alias ends up on the /collections URL.
                SelectCollection(SelectedCollectionId!, SelectedKnowledgeItemId);
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The measured element exists only after a render, and changing the field afterwards
            // does not re-render by itself, so StateHasChanged is needed to apply the height.
            if (firstRender)
            {
                await CalculateHeightAsync();
                StateHasChanged();
            }
        }
        
        private async Task CalculateHeightAsync()
        {
            // Gets the top offset in pixels of the list paper so the columns can fill the rest of
            // the viewport.
            var existingHeightPx = await JS.InvokeAsync<int>("GetTopOfElementById", BuildId("collectionsList"));
            var footerHeightPx = 32;

            // For example, with ViewportHeightStr "800px" and a top of 120, this gives calc(800px
            // - 120px - 32px), which is 648px.
            _knowledgeCollectionsListHeight = $"calc({LayoutViewModel.ViewportHeightStr} - {existingHeightPx}px - {footerHeightPx}px)";
        }
        
        private void HandleKCNotification(NotificationArgs<KnowledgeCollectionNotificationCodeDM, object> args)
        {
            // Only a successful privacy change is handled here, and every other notification code
            // is ignored.
            if (args.Code is KnowledgeCollectionNotificationCodeDM.PrivacySetSuccess)
            {
                kcDrawerManager.CloseKCInfoDrawer();

                if (LayoutViewModel.IsMobile)
                {
                    // On mobile, this returns to the bare list route instead of reselecting, which
                    // OnLocationChanged also treats as clearing the selection.
                    navMan.NavigateTo("/collections", forceLoad: false);
                }
                else
                {
                    // If you are on mobile, then navigate back to /collections. Updating viewModel.SelectedKnowledgeCollectionId
                    // on mobile throws an ArgumentOutOfRangeException as this causes one of the following things to happen:
                    // 1. The detail component is NOT rendered since the detail IS NOT to be shown until you visit /collections/{collectionId}.
                    // 2. viewModel.SelectedKnowledgeCollectionId is not found in viewModel.FilteredKnowledgeCollections/viewModel.KnowledgeCollections.
                    CollectionIdInUrl = viewModel.SelectedKnowledgeCollectionId; // This ensures that the collection is selected after you change the privacy setting.
                    // Because CollectionIdInUrl was just set, SelectedCollectionId resolves to the
                    // same id while the page navigates back to it.
                    SelectCollection(viewModel.SelectedKnowledgeCollectionId, null);
                }
            }
        }

        /// <summary>
        /// Opens the newly created collection by storing its id and navigating to its URL.
        /// </summary>
        private void CreateNewCollectionInvokedEventHandler(object? sender, KnowledgeCollectionsEventArgs e)
        {
            SelectCollection(e.NewCollectionId, null);
        }

        private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
        {
            // Clears the selection when navigation leaves the collections pages, or when it
            // reaches the bare /collections page on mobile, as judged by the IsOnBasePage and
            // IsOnPage helpers.
            if (!navMan.IsOnBasePage("/collections") ||
                LayoutViewModel.IsMobile && navMan.IsOnPage("/collections"))
            {
                // With the view model empty, CollectionId falls back to the first filtered
                // collection on desktop and to null on mobile.
                viewModel.SelectedKnowledgeCollectionId = string.Empty;
            }
        }

        /// <summary>
        /// Ignores any value raised by the list and re-reads the view model selection.
        /// </summary>
        private void SelectCollection()
        {
            SelectCollection(viewModel.SelectedKnowledgeCollectionId);
        }
        
        private void SelectCollection(string collectionId, string? knowledgeItemId = null)
        {
            // The view model is set before navigating so that CollectionId already returns this id
            // when the route parameters are applied again.
            viewModel.SelectedKnowledgeCollectionId = collectionId;
            var url = $"/collections/{collectionId}";
            // For example, ("c1", "i9") gives /collections/c1/i9, while ("c1", null) or ("c1", "")
            // gives /collections/c1.
            url += !string.IsNullOrEmpty(knowledgeItemId) ? $"/{knowledgeItemId}" : string.Empty;
            navMan.NavigateTo(url);
        }

        private async Task OnNewCollectionClicked()
        {
            // Only runs the command. If the new collection is selected, that happens in
            // CreateNewCollectionInvokedEventHandler, not here.
            await viewModel.CreateNewCollectionCommand.ExecuteAsync(true);
        }
    }
}
