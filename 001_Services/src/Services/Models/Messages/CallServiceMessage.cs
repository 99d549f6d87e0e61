/*
 * Defines a record carrying only a message type and a derived record that adds a string id. Being
 * records, two instances compare equal when their type and id are equal.
 */
namespace Selrodex.UnifiedClient.Services.Messages
{
    public record CallServiceMessage
    {
        public CallServiceMessage(CallServiceMessageType type)
        {
            Type = type;
        }

        public CallServiceMessageType Type { get; init; }
    }

    public record CallServiceIdentifierMessage : CallServiceMessage
    {
        public CallServiceIdentifierMessage(CallServiceMessageType type, string id) : base(type)
        {
            Id = id;
        }

        public string Id { get; init; } = string.Empty;
    }
}
