//all optional fields are sensible for default initialization
#pragma warning disable CS8907

namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection
{
    /// <summary>
    /// Represents the context (and state, depending on the operation) for a knowledge collection.
    /// </summary>
    /// <param name="CollectionId">ID of the Collection</param>
    /// <param name="ServerCallId">Server ID of the Call</param>
    /// <param name="ItemId">Knowledge Network ID of the item</param>
    /// <param name="RemoteCaptureUuid">Remote capture UUID of the item</param>
    /// <param name="ItemType">Type of the knowledge item</param>
    /// <param name="ContentType">Content type of an image</param>
    /// <param name="SourceItemId">Remote Capture reference Id of the item for conversion</param>
    public record class KnowledgeCollectionContext
    (
        string CollectionId,
        string? ServerCallId = null,
        string? ItemId = null,
        string? RemoteCaptureUuid = null,
        KnowledgeItemType? ItemType = null,
        string? ContentType = null,
        string? SourceItemId = null
    )
    { }
}
