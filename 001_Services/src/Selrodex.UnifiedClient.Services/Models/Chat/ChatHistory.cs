/*
 * A stored summary of a chat thread (participants, topic, last message, unread count), with a
 * helper that turns its participants into ACS chat participants.
 */
using Azure.Communication;
using Azure.Communication.Chat;

namespace Selrodex.UnifiedClient.Services.Models.Chat
{
    public class ChatHistory
    {
        public string ChatThreadId { get; set; } = String.Empty;
        
        /// <summary>
        /// MinValue marks a history with no recorded activity.
        /// </summary>
        public DateTimeOffset LastActivityUtc { get; set; } = DateTimeOffset.MinValue;
        
        public string LastMessage { get; set; } = String.Empty;
        
        public List<Participant> Participants { get; set; } = new();

        public string Topic { get; set; } = String.Empty;

        public string GroupId { get; set; } = String.Empty;

        public int NewMessageCount { get; set; } = 0;

        /// <summary>
        /// Builds a new list on every call, so changes to the returned list do not touch
        /// Participants.
        /// </summary>
        public List<ChatParticipant> GetChatParticipantList()
        {
            List<ChatParticipant> chatParts = new();

            foreach (var part in this.Participants)
            {
                // Each participant Id is wrapped as an ACS user identifier; a null display name
                // becomes an empty string.
                ChatParticipant cp = new(new CommunicationUserIdentifier(part.Id))
                {
                    DisplayName = part.DisplayName ?? String.Empty
                };

                chatParts.Add(cp);
            }

            return chatParts;
        }
    }
}
