/*
 * Thumbnail placeholder shapes; None is listed last, so it equals 3.
 */
namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public enum ThumbnailPlaceholderType
{
    Square, 
    Rectangle,
    Activity,
    None
}
