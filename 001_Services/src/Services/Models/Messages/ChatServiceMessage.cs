/*
 * Record carrying only a chat service message type; two records with the same type are equal.
 */
namespace Selrodex.UnifiedClient.Services.Messages
{
    public record ChatServiceMessage
    {
        public ChatServiceMessage(ChatServiceMessageType type)
        {
            Type = type;
        }

        public ChatServiceMessageType Type { get; init; }
    }
}
