/*
 * Stores a Teams meeting join URL and recomputes its Id from that URL on every read.
 */
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;

namespace Selrodex.UnifiedClient.ViewModels
{
    public class TeamsMeetingDM
    {
        public string Id => MeetingKnowledgeItem.CreateMeetingIdForTeamsMeeting(JoinUrl);
        public string JoinUrl { get; set; } = string.Empty;
    }
}
