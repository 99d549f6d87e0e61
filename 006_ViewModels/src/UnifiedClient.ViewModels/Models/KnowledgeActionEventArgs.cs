/*
 * Event data giving a knowledge item type plus optional collection and chat thread ids, all
 * settable after creation.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models;

public class KnowledgeActionEventArgs(KnowledgeItemTypeDM itemType, string? collectionId, string? chatThreadId) : EventArgs
{
    public KnowledgeItemTypeDM ItemType { get; set; } = itemType;
    public string? CollectionId { get; set; } = collectionId;
    public string? ChatThreadId { get; set; } = chatThreadId;
}
