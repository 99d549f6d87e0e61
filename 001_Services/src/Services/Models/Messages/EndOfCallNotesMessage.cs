/*
 * Ties a message type to a collection id and a server call id; all three come from the constructor
 * with no defaults and stay read-only, so null strings pass through unchanged.
 */
namespace Selrodex.UnifiedClient.Services.Messages
{
    public class EndOfCallNotesMessage
    {
        public EndOfCallNotesMessage(EndOfCallNotesMessageType type, string collectionId, string serverCallId)
        {
            Type = type;
            CollectionId = collectionId;
            ServerCallId = serverCallId;
        }

        public EndOfCallNotesMessageType Type { get; }
        public string CollectionId { get; }
        public string ServerCallId { get; }
    }
}
