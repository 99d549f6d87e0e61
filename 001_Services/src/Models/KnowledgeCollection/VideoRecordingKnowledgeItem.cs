namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;

public class VideoRecordingKnowledgeItem : KnowledgeItem, ISharePointKnowledgeItem
{
    public VideoRecordingKnowledgeItem()
    {
        ItemType = KnowledgeItemType.VideoRecording;
        Thumbnail = new KnowledgeItemThumbnail()
        {
            KnowledgeItemId = Id
        };
    }

    public override string Id
    {
        get => base.Id;
        set
        {
            base.Id = value;
            Thumbnail.KnowledgeItemId = value;
        }
    }

    public required string DriveId { get; set; } = string.Empty;

    public TimeSpan RecordingDuration { get; init; } = TimeSpan.MinValue;

    public string RecordingId { get; init; } = string.Empty;

    public DateTimeOffset RecordingStartTime { get; init; } = DateTimeOffset.MinValue;

    /// <summary>
    /// File size on disk in bytes
    /// </summary>
    public long FileSize { get; set; } = -1;

    public string ServerCallId { get; init; } = string.Empty;

    public string Url { get; set; } = string.Empty;

    /// <summary>
    /// Service-generated index of the auto-generated thumbnail.
    /// 
    /// This is a MS graph value and will need to be tracked for now, in case we change the thumbnail index of all videos,
    /// per customer.
    /// 
    /// </summary>
    public int Index { get; set; } = 0;

    public override string ReferenceId => DriveId;

    public KnowledgeItemThumbnail Thumbnail { get; set; }

    public bool CanReadFile { get; set; }

    public bool CanWriteFile { get; set; }
}
