/*
 * Code-behind for a list of knowledge collections. On init it loads the collections through the
 * injected view model and reports loading to the parent. It keeps the selected id in sync both
 * ways, from parameters into the view model and from clicks out through the callback. The list
 * shows nothing until a CSS height has been computed from the element's top offset after the first
 * render. Viewport changes recompute that height, and a pending selection change scrolls the item
 * into view once the height is known.
 */
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using AsyncAwaitBestPractices;
using CommunityToolkit.Mvvm.Messaging;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection;
public partial class KnowledgeCollectionsList : NowComponent, IDisposable
{
    [Inject] NavigationManager navMan { get; set; }
    [Inject] IJSRuntime JS { get; set; }
    [Inject] IKnowledgeCollectionsViewModel viewModel { get; set; }

    [Parameter] public string SelectedKnowledgeCollectionId { get; set; } = string.Empty;
    [Parameter] public EventCallback<string> SelectedKnowledgeCollectionIdChanged { get; set; }
    [Parameter] public EventCallback<bool> IsLoadingChanged { get; set; }

    bool _collectionHeightSet = false;
    bool _scrollToCollection = false;
    string _collectionHeight = string.Empty;

    /// <summary>
    /// Returning an empty list until the height is set keeps items from rendering into a container
    /// that has no size yet.
    /// </summary>
    List<KnowledgeCollectionDM> _filteredCollections
    {
        get
        {
            if (!_collectionHeightSet)
            {
                return [];
            }
            return viewModel.FilteredKnowledgeCollections;
        }
    }

    protected override async Task OnInitializedAsync()
    {
        InitializeTracking("collection", "list");

        SetBindingContext(viewModel);
        StartProcessingBreakpointChanges();
        StartProcessingViewportSizeChanges(CalculateHeightAsync);

        await IsLoadingChanged.InvokeAsync(true);
        try
        {
            await viewModel.SearchCollectionsCommand.ExecuteAsync(null);
        }
        finally
        {
            await IsLoadingChanged.InvokeAsync(false);
        }
    }

    public new void Dispose()
    {
        base.Dispose();
    }

    protected override void OnParametersSet()
    {
        if (viewModel.SelectedKnowledgeCollectionId != SelectedKnowledgeCollectionId)
        {
            viewModel.SelectedKnowledgeCollectionId = SelectedKnowledgeCollectionId;
            // The scroll is deferred to OnAfterRenderAsync, which runs it only after the height is
            // set and then clears the flag.
            _scrollToCollection = true;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await CalculateHeightAsync();
            // The extra render is needed because the height is computed after the first render, so
            // only now does _filteredCollections return the real items.
            StateHasChanged();
        }

        if (_collectionHeightSet && _scrollToCollection)
        {
            if (!LayoutViewModel.IsMobile)
            {
                await JS.InvokeVoidAsync("ScrollElementIntoView", $"ON-collection-list-{SelectedKnowledgeCollectionId}", "smooth");
            }
            _scrollToCollection = false;
        }
    }

    private async Task CalculateHeightAsync()
    {
        var rectOffset = await JS.InvokeAsync<int>("GetTopOfElementById", BuildId("collectionsListPaper"));
        // With a viewport string of "100vh" and an offset of 120, this yields "calc(100vh - 120px
        // - 32px)".
        var height = $"{LayoutViewModel.ViewportHeightStr} - {rectOffset}px - {32}px";
        if (LayoutViewModel.IsMobile)
        {
            height += " - var(--bottom-toolbar-height)";
        }
        _collectionHeight = "calc(" + height + ")";
        _collectionHeightSet = true;
    }

    void SelectKnowledgeCollection(string collectionId)
    {
        SelectedKnowledgeCollectionId = collectionId;
        viewModel.SelectedKnowledgeCollectionId = collectionId;
        // The method is synchronous, so the parent callback is started without awaiting it.
        SelectedKnowledgeCollectionIdChanged.InvokeAsync(collectionId).SafeFireAndForget();
    }

    private async Task HandleListFilterChangedAsync(IReadOnlyCollection<KnowledgeCollectionsListFilters> values)
    {
        // The selected flags are OR-ed together, so a null or empty selection sends None.
        var filtersValue = KnowledgeCollectionsListFilters.None;
        if (values != null)
        {
            foreach (var item in values)
            {
                filtersValue |= item;
            }
        }
        await viewModel.SetCollectionsFilterCommand.ExecuteAsync(filtersValue);
        this.StateHasChanged();
    }
}
