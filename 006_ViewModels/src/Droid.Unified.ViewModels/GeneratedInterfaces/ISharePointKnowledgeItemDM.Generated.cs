/*
 * Declares a knowledge item's storage details, all settable: id, drive id, long file size,
 * thumbnail, and read and write flags.
 */
namespace Selrodex.UnifiedClient.ViewModels;

public partial interface ISharePointKnowledgeItemDM
{
    string Id { get; set; }

    KnowledgeItemThumbnailDM Thumbnail { get; set; }

    string DriveId { get; set; }

    long FileSize { get; set; }

    bool CanReadFile { get; set; }

    bool CanWriteFile { get; set; }
}
