/*
 * Code-behind for a component that shows the metadata category values of one knowledge item,
 * backed by an injected view model. On initialization it registers tracking names, binds to the
 * view model and starts breakpoint processing. When its parameters change, it copies the ids into
 * the view model and awaits the refresh command. The displayed values are flattened from the view
 * model's categories on each read. Search and update requests are passed through to the view
 * model.
 */
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using Selrodex.UnifiedClient.ViewModels.Models.KnowledgeCollection;
using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.ManagedMetadata;

public partial class ManagedMetadataCategories : NowComponent, IDisposable
{
    [Inject]
    private IKnowledgeCollectionManagedMetadataCategoriesViewModel viewModel { get; set; } = null!;

    [Parameter]
    [EditorRequired]
    public string CollectionId { get; set; } = string.Empty;

    [Parameter]
    [EditorRequired]
    public string ItemId { get; set; } = string.Empty;

    [Parameter]
    [EditorRequired]
    public bool IsVertical { get; set; }

    /// <summary>
    /// Builds a new list on each access by appending every category's Values in category order; for
    /// example, categories holding 2 and 3 values yield 5 entries, and no categories yield an empty
    /// list.
    /// </summary>
    private List<ManagedMetadataCategoryValueDM> _categoriesToDisplay
    {
        get
        {
            List<ManagedMetadataCategoryValueDM> categoryValues = [];
            foreach (ManagedMetadataCategoryDM c in viewModel.MetadataCategories)
            {
                categoryValues.AddRange(c.Values);
            }
            return categoryValues;
        }
    }

    protected override void OnInitialized()
    {
        InitializeTracking("image", "viewerDialog",
          "metadata", "categories");
        SetBindingContext(viewModel);
        StartProcessingBreakpointChanges();
    }

    protected override async Task OnParametersSetAsync()
    {
        // && binds tighter than ||, so a refresh runs when a non-empty collection id or a
        // non-empty item id differs from the view model's; empty ids alone never trigger one.
        if (!string.IsNullOrEmpty(CollectionId) && CollectionId != viewModel.CurrentKnowledgeCollectionId
          || !string.IsNullOrEmpty(ItemId) && ItemId != viewModel.CurrentKnowledgeItemId)
        {
            // Both ids are copied once a refresh is triggered, so an empty ItemId can overwrite
            // the view model's item id.
            viewModel.CurrentKnowledgeCollectionId = CollectionId;
            viewModel.CurrentKnowledgeItemId = ItemId;
            await viewModel.RefreshMetadataCategoriesCommand.ExecuteAsync(null!); // The ExecuteAsync method is not nullable.
        }
    }

    private void Dispose()
    {
        base.Dispose();
    }
    /// <summary>
    /// Returns the view model's search results unchanged, passing the cancellation token along.
    /// </summary>
    private async Task<IEnumerable<ManagedMetadataCategoryValueDM>> SearchForMetadataCategoryValuesAsync(SearchMetadataCategoriesParameters searchArgs, CancellationToken cancellationToken)
    {
        var models = await viewModel.SearchForMetadataCategoryValuesAsync(searchArgs, cancellationToken);
        return models;
    }

    /// <summary>
    /// Awaits the view model's update command with the given arguments.
    /// </summary>
    private async Task UpdateMetadataCategoryValueAsync(UpdateMetadataCategoryValuesArgsDM updateArgs)
    {
        await viewModel.UpdateMetadataCategoryValueCommand.ExecuteAsync(updateArgs);
    }
}
