/*
 * Holds the participant ids and topic for starting a chat; the default has no ids and an empty
 * topic.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models.Chat;
public class StartChatParameters
{
    public List<string> ChatParticipantIds { get; }
    public string Topic { get; }

    public StartChatParameters()
    {
        ChatParticipantIds = new List<string>();
        Topic = string.Empty;
    }

    public StartChatParameters(string chatParticipantId, string topic)
    {
        ChatParticipantIds = new List<string> { chatParticipantId };
        Topic = topic;
    }

    public StartChatParameters(List<string> chatParticipantIds, string topic)
    {
        ChatParticipantIds = chatParticipantIds;
        Topic = topic;
    }

    public bool IsValid()
    {
        // Only the ids are checked, so an empty topic passes; a whitespace id like " " also
        // passes, since IsNullOrEmpty is used.
        return ChatParticipantIds.Count > 0 && !ChatParticipantIds.Any(String.IsNullOrEmpty);
    }
}
