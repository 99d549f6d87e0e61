/*
 * Shows a preview of a knowledge collection, chosen by id, in a drawer whose height fills the
 * viewport below the container. The id parameter is passed to the view model. After each render, a
 * JS call measures the container's top offset. That offset is then subtracted from the viewport
 * height in a CSS calc expression.
 */
using System;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.ComponentModel;

using Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.KnowledgeCollectionDetails;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.Drawers;

public partial class KnowledgeCollectionPreviewDrawer : IDisposable
{
    [Inject]
    IJSRuntime JS { get; set; } = null!;

    [Inject]
    IDrawerManager drawerManager { get; set; } = null!;

    [Inject]
    IBaseKnowledgeCollectionViewModel viewModel { get; set; } = null!;

    [Parameter]
    public string KnowledgeCollectionId { get; set; } = string.Empty;

    private int _containerTop = 0;

    /// <summary>
    /// The element id that the JS lookup uses to find the container.
    /// </summary>
    private readonly string _containerId = "knowledge-collection-preview-container";

    private KnowledgeCollectionDM? CollectionDetails => viewModel.CurrentKnowledgeCollection;
    /// <summary>
    /// A measured top of 120 gives "calc(&lt;viewport height&gt; - 120px)". Until the first
    /// measurement, the top is 0 and the full viewport height is used.
    /// </summary>
    private string _containerHeight => $"calc({LayoutViewModel.ViewportHeightStr} - {_containerTop}px)";

    protected override void OnInitialized()
    {
        InitializeTracking("collection", "drawers", "preview");
        SetBindingContext(viewModel);
        StartProcessingViewportSizeChanges();
    }

    /// <summary>
    /// Dispose unmanaged and managed objects and release resources
    /// </summary>
    public new void Dispose()
    {
        base.Dispose();
    }

    /// <inheritdoc/>
    protected override void OnParametersSet()
    {
        // Runs on every parameter update, so changing the id points the view model at another
        // collection.
        viewModel.KnowledgeCollectionId = KnowledgeCollectionId;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // The measured offset is stored here and used by _containerHeight on the next render.
        var topOfContainer = await JS.InvokeAsync<int>("GetTopOfElementById", _containerId);
        _containerTop = topOfContainer;
    }
}
