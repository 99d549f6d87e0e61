/*
 * Holds one chat message for display, filled either from an Azure Communication Services
 * ChatMessage or, through the protected constructor, from an IdaChatMessage. Equality and hashing
 * use the same five fields, so equal messages hash alike.
 */
using Azure.Communication.Chat;
using Selrodex.UnifiedClient.Services.Models.Ida;
using System;

namespace Selrodex.UnifiedClient.ViewModels.Models
{
    public class ChatMessageDM
    {
        public ChatMessageDM()
        {

        }
        public ChatMessageDM(ChatMessage cm)
        {
            SequenceId = cm.SequenceId;
            // A missing sender, display name or content becomes an empty string rather than null.
            SenderId = cm.Sender?.RawId ?? string.Empty;
            SenderDisplayName = cm.SenderDisplayName ?? string.Empty;
            Message = cm.Content?.Message ?? string.Empty;
            CreatedOn = cm.CreatedOn;
        }

        /// <summary>
        /// Fields are copied as given, with no null fallback; only derived types can call this
        /// constructor.
        /// </summary>
        protected ChatMessageDM(IdaChatMessage cm)
        {
            SequenceId = cm.SequenceId;
            SenderId = cm.SenderId;
            SenderDisplayName = cm.SenderDisplayName;
            Message = cm.Message;
            CreatedOn = cm.CreatedOn;

        }

        public string SequenceId { get; } = string.Empty;
        public string SenderId { get; } = string.Empty;
        public string SenderDisplayName { get; set; } = string.Empty;
        public string Message { get; } = string.Empty;
        public string? ProfilePicture { get; set; }
        public DateTimeOffset CreatedOn { get; }

        /// <summary>
        /// ProfilePicture is left out, so two messages that differ only in picture are equal.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is ChatMessageDM dM &&
                   SequenceId == dM.SequenceId &&
                   SenderId == dM.SenderId &&
                   SenderDisplayName == dM.SenderDisplayName &&
                   Message == dM.Message &&
                   CreatedOn == dM.CreatedOn;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(SequenceId, SenderId, SenderDisplayName, Message, CreatedOn);
        }
    }
}
