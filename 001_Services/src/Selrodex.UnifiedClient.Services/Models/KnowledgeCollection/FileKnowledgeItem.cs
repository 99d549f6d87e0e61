/*
 * Describes a file as a knowledge item with size, URL, drive id, content type, access flags and a
 * thumbnail. The thumbnail is created in the constructor and carries the item's id.
 */
namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;

public class FileKnowledgeItem : KnowledgeItem, ISharePointKnowledgeItem
{
    public FileKnowledgeItem()
    {
        ItemType = KnowledgeItemType.File;
        Thumbnail = new KnowledgeItemThumbnail()
        {
            KnowledgeItemId = Id
        };
    }

    /// <summary>
    /// The setter copies each new id into the thumbnail, so the two stay in step. This relies on
    /// Thumbnail being non-null, which the constructor ensures.
    /// </summary>
    public override string Id
    {
        get => base.Id;
        set
        {
            base.Id = value;
            Thumbnail.KnowledgeItemId = value;
        }
    }

    /// <summary>
    /// -1 marks a size that has not been set.
    /// </summary>
    public long FileSize { get; set; } = -1;

    public override string ReferenceId => DriveId;

    public string Url { get; set; } = string.Empty;

    public string DriveId { get; set; } = string.Empty;

    public string ContentType { get; set; } = string.Empty;

    public KnowledgeItemThumbnail Thumbnail { get; set; }

    public bool CanReadFile { get; set; }

    public bool CanWriteFile { get; set; }
}
