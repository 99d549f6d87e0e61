/*
 * Tracks a knowledge item's thumbnail URL, state and expiry; expiry defaults to one hour after
 * creation, and IsExpired is strictly after.
 */
#nullable enable

namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;

public class KnowledgeItemThumbnail
{
    public string KnowledgeItemId { get; set; } = string.Empty;

    public KnowledgeItemThumbnailState State { get; set; }

    public string ThumbnailUrl { get; set; } = string.Empty;

    public DateTime ExpirationDateTime { get; set; } = DateTime.UtcNow.AddHours(1);

    public bool IsExpired()
    {
        return DateTime.UtcNow > ExpirationDateTime;
    }
}
