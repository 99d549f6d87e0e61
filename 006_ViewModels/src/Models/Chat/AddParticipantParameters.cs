/*
 * Holds the participant ids to add to a chat and an IncludeChatHistory flag; the default has no
 * ids and the flag off.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models.Chat;

public class AddParticipantToChatParameters
{
    public List<string> ParticipantIds { get; }
    public bool IncludeChatHistory { get; }

    public AddParticipantToChatParameters()
    {
        ParticipantIds = new List<string>();
        IncludeChatHistory = false;
    }

    public AddParticipantToChatParameters(string participantId, bool includeChatHistory)
    {
        ParticipantIds = new List<string> { participantId };
        IncludeChatHistory = includeChatHistory;
    }

    public AddParticipantToChatParameters(List<string> participantIds, bool includeChatHistory)
    {
        ParticipantIds = participantIds;
        IncludeChatHistory = includeChatHistory;
    }

    public bool IsValid()
    {
        // Invalid when the list is empty or when any id is null, empty or whitespace only, such as
        // " ".
        return ParticipantIds.Count > 0 && !ParticipantIds.Any(string.IsNullOrWhiteSpace);
    }
}
