// Stand-in for the Azure.Communication.Chat package: the chat message and participant models.
namespace Azure.Communication.Chat;

public readonly struct ChatMessageType : IEquatable<ChatMessageType>
{
    private readonly string? _value;

    public ChatMessageType(string value) => _value = value ?? throw new ArgumentNullException(nameof(value));

    /// <summary>
    /// This stub defines only Text. The library also defines Html, TopicUpdated, ParticipantAdded
    /// and ParticipantRemoved.
    /// </summary>
    public static ChatMessageType Text { get; } = new("text");

    public bool Equals(ChatMessageType other) => string.Equals(_value, other._value, StringComparison.OrdinalIgnoreCase);
    public override bool Equals(object? obj) => obj is ChatMessageType other && Equals(other);
    public override int GetHashCode() => _value?.ToLowerInvariant().GetHashCode() ?? 0;
    public override string ToString() => _value ?? string.Empty;
    public static bool operator ==(ChatMessageType left, ChatMessageType right) => left.Equals(right);
    public static bool operator !=(ChatMessageType left, ChatMessageType right) => !left.Equals(right);
}

public class ChatMessageContent
{
    internal ChatMessageContent(string? message) => Message = message;

    public string? Message { get; }
}

public class ChatMessage
{
    internal ChatMessage(string id, ChatMessageType type, string sequenceId, ChatMessageContent content,
        string? senderDisplayName, DateTimeOffset createdOn, CommunicationIdentifier? sender)
    {
        Id = id;
        Type = type;
        SequenceId = sequenceId;
        Content = content;
        SenderDisplayName = senderDisplayName;
        CreatedOn = createdOn;
        Sender = sender;
    }

    /// <summary>
    /// The library's ChatMessage also has Version, EditedOn, DeletedOn and Metadata, which this
    /// stub leaves out.
    /// </summary>
    public string Id { get; }
    public ChatMessageType Type { get; }
    public string SequenceId { get; }
    public ChatMessageContent Content { get; }
    public string? SenderDisplayName { get; }
    public DateTimeOffset CreatedOn { get; }
    public CommunicationIdentifier? Sender { get; }
}

public class ChatParticipant
{
    public ChatParticipant(CommunicationIdentifier identifier) =>
        User = identifier ?? throw new ArgumentNullException(nameof(identifier));

    public CommunicationIdentifier User { get; }
    public string? DisplayName { get; set; }
}

public class SendChatMessageResult
{
    internal SendChatMessageResult(string id) => Id = id;

    public string Id { get; }
}
