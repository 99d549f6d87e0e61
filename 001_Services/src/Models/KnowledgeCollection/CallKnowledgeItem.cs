/*
 * Describes a call as a knowledge item, with ItemType set to Call and ReferenceId taken from
 * ServerCallId.
 */
namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;

public class CallKnowledgeItem : KnowledgeItem
{
    public CallKnowledgeItem()
    {
        ItemType = KnowledgeItemType.Call;
    }

    /// <summary>
    /// Reads ServerCallId on every access, so it follows any later change to that property.
    /// </summary>
    public override string ReferenceId => ServerCallId;

    public string ServerCallId { get; set; } = string.Empty;

    public string GroupCallId { get; set; } = string.Empty;

    public string GroupCallTopic { get; set; } = string.Empty;

    public DateTime StartTime { get; set; } = DateTime.UtcNow;

    public string TranscriptUrl { get; set; } = string.Empty;

    public string Notes { get; set; } = string.Empty;

    public string CallSummaryId { get; set; } = string.Empty;
}
