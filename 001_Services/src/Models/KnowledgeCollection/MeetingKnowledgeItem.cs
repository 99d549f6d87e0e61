/*
 * Describes a meeting as a knowledge item, with ReferenceId taken from MeetingId.
 */
using System.Security.Cryptography;
using System.Text;

namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;

public class MeetingKnowledgeItem : KnowledgeItem
{
    public MeetingKnowledgeItem()
    {
        ItemType = KnowledgeItemType.Meeting;
    }

    public override string ReferenceId => MeetingId;

    public string MeetingId { get; set; } = string.Empty;

    public bool IsTeamsMeeting { get; set; }

    /// <summary>
    /// SHA-384 gives 48 bytes, which Base64 turns into a 64-character id. The same join URL always
    /// maps to the same id.
    /// </summary>
    public static string CreateMeetingIdForTeamsMeeting(string teamsJoinUrl)
    {
        var bytes = SHA384.HashData(Encoding.UTF8.GetBytes(teamsJoinUrl!));
        return Convert.ToBase64String(bytes);
    }
}
