/*
 * Caches an image string under an identifier with an expiry time and a delegated access flag.
 */
namespace Selrodex.UnifiedClient.Services.Models.Image;

public class ImageCacheItem
{
    public ImageCacheItem() { }

    public ImageCacheItem(
        string id,
        string image = "",
        DateTime? expirationTime = null,
        bool readWithDelegatedAccess = false
    )
    {
        Id = id;
        Image = image;
        ReadWithDelegatedAccess = readWithDelegatedAccess;
        // If no expiration time is given, the default stays: one hour after construction, in UTC.
        if (expirationTime.HasValue)
            ExpirationTime = expirationTime.Value;
    }

    public string Id { get; set; } = string.Empty;
    public string Image { get; set; } = string.Empty;

    public bool ReadWithDelegatedAccess { get; set; }

    public DateTime ExpirationTime { get; set; } = DateTime.UtcNow.AddHours(1);

    /// <summary>
    /// Strictly after: at exactly ExpirationTime the item still counts as live.
    /// </summary>
    public bool IsExpired => DateTime.UtcNow > ExpirationTime;
}
