/*
 * Groups knowledge items by collection date, which defaults to DateTime.MinValue.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models.KnowledgeCollection;

public class KnowledgeCollectionTimelineEntry()
{
    public List<KnowledgeItemDM> Items { get; set; } = new List<KnowledgeItemDM>();
    public DateTime DateCollected { get; set; }
}
