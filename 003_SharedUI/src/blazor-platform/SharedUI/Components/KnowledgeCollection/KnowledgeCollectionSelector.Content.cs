/*
 * Renders the selector list in priority order: the loading view while busy, then the empty view,
 * then the collection cards.
 */
using Microsoft.AspNetCore.Components.Rendering;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection
{
    public partial class KnowledgeCollectionSelector
    {
        /// <summary>The selector's list: loading, no collections, or a card for each collection found.</summary>
        private void cce(RenderTreeBuilder builder)
        {
            if (viewModel.IsBusy)
            {
                LoadingContent(builder);
            }
            else if (viewModel.FilteredKnowledgeCollections is not { Count: > 0 })
            {
                // The pattern matches a null list as well as an empty one.
                NoCollectionsContent(builder);
            }
            else
            {
                builder.OpenComponent<Collection<KnowledgeCollectionDM>>(0);
                builder.AddComponentParameter(1, "Items", viewModel.FilteredKnowledgeCollections);
                // The cast turns the method group into the template delegate type that the
                // parameter expects.
                builder.AddComponentParameter(2, "ItemTemplate", (RenderFragment<KnowledgeCollectionDM>)CollectionCardContent);
                builder.CloseComponent();
            }
        }
    }
}
