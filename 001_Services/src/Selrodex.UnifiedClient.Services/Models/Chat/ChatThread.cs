/*
 * Holds one chat conversation in memory: its ACS thread client, messages, participants, paging
 * state and draft text. A thread is built either from a stored ChatHistory or from an ACS thread
 * client with a participant list. Incoming message and participant batches are then merged through
 * the update methods, which report whether anything was applied. ParticipantsMatch finds the
 * existing thread for a given set of user ids.
 */
using System.Collections.ObjectModel;
using Azure;
using Azure.Communication;
using Azure.Communication.Chat;

namespace Selrodex.UnifiedClient.Services.Models.Chat
{
    public class ChatThread
    {
        /// <summary>
        /// One hour past MinValue, so a fresh thread's LastUpdateUtc stays strictly later than a
        /// LastActivityUtc of MinValue.
        /// </summary>
        public static DateTimeOffset InitialDateTimeOffset { get; } = DateTimeOffset.MinValue + new TimeSpan(1, 0, 0);

        public ChatThreadClient? ThreadClient { get; set; }

        public string ChatThreadId { get; set; } = String.Empty;

        public List<ChatMessage> Messages { get; set; } = new();

        public List<ChatParticipant> Participants { get; set; } = new();

        public string LastMessage { get; set; } = String.Empty;

        public string Topic { get; internal set; }

        public DateTimeOffset LastUpdateUtc { get; internal set; }

        public DateTimeOffset? LastActivityUtc { get; internal set; }

        public string DraftMessage { get; set; } = String.Empty;
        
        /// <summary>
        /// This is the activity group id for chat threads created from activity feeds
        /// </summary>
        public string GroupId { get; internal set; } = String.Empty;

        public int NewMessageCount { get; set; }

        public bool MorePages { get; set; } = true;

        /// <summary>
        /// Not set by any constructor, so it stays null until a caller assigns it before paging
        /// back.
        /// </summary>
        public IAsyncEnumerator<Page<ChatMessage>> PreviousPageEnumerator { get; set; }

        public bool LoadingPage { get; internal set; }

        // Create new thread from stored chat history
        public ChatThread(ChatHistory chatHistory)
        {
            // ThreadClient is left null on this path and has to be assigned before any ACS call is
            // made through this thread.
            ChatThreadId = chatHistory.ChatThreadId;
            LastMessage = chatHistory.LastMessage;
            LastActivityUtc = chatHistory.LastActivityUtc;
            NewMessageCount = chatHistory.NewMessageCount;

            // Rebuilds participants the same way ChatHistory.GetChatParticipantList does: ACS user
            // identifier from Id, null display name becomes empty.
            foreach (var part in chatHistory.Participants)
            {
                ChatParticipant cp = new(new CommunicationUserIdentifier(part.Id))
                {
                    DisplayName = part.DisplayName ?? String.Empty
                };

                this.Participants.Add(cp);
            }

            Topic = chatHistory.Topic;
            GroupId = chatHistory.GroupId;

            LastUpdateUtc = InitialDateTimeOffset;
        }

        // Create a new thread from incoming ACS chat
        public ChatThread(ChatThreadClient ctc, List<ChatParticipant> cps, string topic)
        {
            ThreadClient = ctc;
            this.Messages = new List<ChatMessage>();
            // Stores the caller's list itself, not a copy, so participants added later by
            // UpdateChatParticipants also show up in that list.
            this.Participants = cps;
            this.Topic = topic;

            LastUpdateUtc = InitialDateTimeOffset;
            LastActivityUtc = DateTimeOffset.MinValue;
        }

        // Return true if there are new messages to add to the thread
        public bool UpdateChatMessages(List<ChatMessage> newMessages)
        {
            // Set on every replace or append, so any non-empty batch returns true even when its
            // messages equal the stored ones.
            bool newMessagesAdded = false;

            foreach (var msg in newMessages)
            {
                ChatMessage? matchingMessage = null;

                // Linear search by message Id, so the merge costs messages times batch size.
                foreach (var existingMessage in this.Messages)
                {
                    if (existingMessage.Id == msg.Id)
                    {
                        matchingMessage = existingMessage;
                        break;
                    }
                }

                // A matching Id replaces the stored message in place and keeps its position;
                // unknown Ids are appended in batch order without sorting.
                if (matchingMessage != default(ChatMessage))
                {
                    int index = this.Messages.IndexOf(matchingMessage);
                    if (index >= 0)
                    {
                        newMessagesAdded = true;
                        this.Messages[index] = msg;
                    }
                }
                else
                {
                    // New message != null && message == null
                    newMessagesAdded = true;
                    this.Messages.Add(msg);
                }
            }

            return newMessagesAdded;
        }

        // Return true if there are new participants in the chat thread
        public bool UpdateChatParticipants(ObservableCollection<ChatParticipant> newParts)
        {
            bool isNewParticipant = false;
            // A snapshot taken before adding, so two entries in one batch with the same User are
            // both added.
            List<ChatParticipant> currentParts = this.Participants.ToList();

            foreach (var newcp in newParts)
            {
                // Compares the User identifiers with ==; existing participants are never removed
                // or updated.
                ChatParticipant? matchingcp = currentParts.Find(p => p.User == newcp.User);

                if (matchingcp == default(ChatParticipant))
                {
                    isNewParticipant = true;
                    this.Participants.Add(newcp);
                }
            }

            return isNewParticipant;
        }

        // If the two contain the exact same set of participants return true
        public bool ParticipantsMatch(List<string> acsUserIds, bool includeGroupIdChats = false)
        {
            var participantsList = this.Participants.ToList();

            // Threads with a GroupId only match when includeGroupIdChats is true.
            if (includeGroupIdChats || String.IsNullOrEmpty(GroupId))
            {
                // Counts must be equal and every id must match some participant's RawId. For
                // example, ids a and b against participants a and b return true, while ids a and c
                // return false.
                if (acsUserIds.Count == this.Participants.Count)
                {
                    return acsUserIds.TrueForAll(id => participantsList.Exists(cp => cp.User.RawId == id));
                }
            }

            return false;
        }
    }
}
