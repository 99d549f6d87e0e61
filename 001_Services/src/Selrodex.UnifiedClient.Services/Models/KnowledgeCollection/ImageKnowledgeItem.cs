/*
 * Describes an image as a knowledge item with size, URL, drive id, related call id, location,
 * access flags, an optional analysis and a thumbnail. The constructor creates the thumbnail, and
 * every Id change is copied into it.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;

namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;

public class ImageKnowledgeItem : KnowledgeItem, ISharePointKnowledgeItem
{
    public ImageKnowledgeItem()
    {
        ItemType = KnowledgeItemType.Image;
        Thumbnail = new KnowledgeItemThumbnail()
        {
            KnowledgeItemId = Id
        };
    }

    /// <summary>
    /// Keeps Thumbnail.KnowledgeItemId equal to Id. Replacing Thumbnail with a new object later
    /// breaks this link until Id is set again.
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

    public override string ReferenceId => DriveId;

    /// <summary>
    /// -1 marks a size that has not been set.
    /// </summary>
    public long FileSize { get; set; } = -1;

    public string Url { get; set; } = string.Empty;

    public string DriveId { get; set; } = string.Empty;

    public string ServerCallId { get; set; } = string.Empty;

    public GeoCoordinate Location { get; set; } = new GeoCoordinate();

    public KnowledgeItemThumbnail Thumbnail { get; set; }

    public bool CanReadFile { get; set; }

    public bool CanWriteFile { get; set; }

    public Models.AI.ComputerVision.CVAnalysis? Analysis { get; set; }
}
