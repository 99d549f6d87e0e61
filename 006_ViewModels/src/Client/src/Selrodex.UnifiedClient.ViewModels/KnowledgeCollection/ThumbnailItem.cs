/*
 * Holds a collection Id, an item Id and a placeholder type; both Ids default to empty strings.
 */
namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection
{
    public class ThumbnailItem
    {
        public string CollectionId { get; set; } = string.Empty;
        
        public string ItemId { get; set; } = string.Empty;

        public ThumbnailPlaceholderType PlaceholderType { get; set; }
    }
}
