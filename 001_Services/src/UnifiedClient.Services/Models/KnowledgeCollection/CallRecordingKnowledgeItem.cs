using System.Text.Json;
using Selrodex.UnifiedClient.Services.Models.Graph;

namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;

/// <summary>
/// Represents a call recording item within a knowledge collection.
/// </summary>
public class CallRecordingKnowledgeItem : KnowledgeItem, ISharePointKnowledgeItem
{
    /// <inheritdoc />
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
    /// Gets or sets the Drive ID of the recioridng in the knowledge network.
    /// </summary>
    public required string DriveId { get; set; } = string.Empty;

    /// <summary>
    /// Duration of the recording
    /// </summary>
    public required TimeSpan RecordingDuration { get; init; }

    /// <summary>
    /// Gets the ID of the recording in the callingrecording API.
    /// </summary>
    public required string RecordingId { get; init; }

    /// <summary>
    /// Represents the start time of a recording session.
    /// </summary>
    public required DateTimeOffset RecordingStartTime { get; init; }

    /// <summary>
    /// Gets or sets the file size of the recording in bytes.
    /// </summary>
    public long FileSize { get; set; } = -1;

    /// <summary>
    /// Gets or sets the URL of the thumbnail.
    /// </summary>
    public string ThumbnailUrl { get; set; } = string.Empty;

    /// <summary>
    /// Initializes a new instance of the <see cref="CallRecordingKnowledgeItem"/> class.
    /// </summary>
    public CallRecordingKnowledgeItem()
    {
        ItemType = KnowledgeItemType.CallRecording;
        Thumbnail = new KnowledgeItemThumbnail
        {
            KnowledgeItemId = Id
        };
    }

    /// <summary>
    /// Index of the item, which used for display ordering
    /// </summary>
    public int Index { get; set; }
    /// <inheritdoc />
    public override string ReferenceId => DriveId;
    /// <summary>
    /// Gets or sets the thumbnail associated with the knowledge item.
    /// </summary>
    public KnowledgeItemThumbnail Thumbnail { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether read file.
    /// </summary>
    public bool CanReadFile { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether write file.
    /// </summary>
    public bool CanWriteFile { get; set; }

    /// <summary>
    /// ServerCallId that this recording is capture of
    /// </summary>
    public required string ServerCallId { get; init; }

    /// <summary>
    /// Gets or sets the URL to the recording video.
    /// </summary>
    public required string Url { get; set; }

    /// <summary>
    /// Checks if the DriveId is valid
    /// </summary>
    /// <returns>true if drive Id is valid, false otherwise</returns>
    public bool HasValidDriveId()
    {
        var item = DriveIdentifier.Parse(DriveId);
        return item is not null
            && !string.IsNullOrWhiteSpace(item.DriveId)
            && !string.IsNullOrWhiteSpace(item.ItemId);
    }
}
