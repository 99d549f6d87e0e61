/*
 * Bundles a collection id, an item id and a flag for skipping the SharePoint-side delete.
 */
namespace Selrodex.UnifiedClient.ViewModels
{
    public readonly record struct DeleteSharePointItemParameters(string CollectionId, string ItemId, bool BypassDeletingFromSharePoint);
}
