namespace Selrodex.UnifiedClient.Services.Models.Image;

/// <summary>
/// List of ImageCacheItem objects
/// </summary>
public class ImageCacheItemList : List<ImageCacheItem> { }
