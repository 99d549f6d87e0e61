/*
 * Carries a contact selector action and, optionally, the chat thread it applies to, to event
 * handlers.
 */
using System;

namespace Selrodex.UnifiedClient.ViewModels.Models
{
    public class ContactActionEventArgs : EventArgs
    {
        public ContactSelectorAction Action { get; set; }
        public string? ChatThreadId { get; set; }
        public ContactActionEventArgs(ContactSelectorAction action, string? chatThreadId)
        {
            Action = action;  
            ChatThreadId = chatThreadId;
        }
    }

}
