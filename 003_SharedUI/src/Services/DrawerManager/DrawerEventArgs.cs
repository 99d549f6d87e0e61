/*
 * Event payloads for drawer open and close notifications. The base type carries only the open
 * flag. One subclass adds contacts-drawer placement and participant options, and the other adds a
 * chat thread id. Every value is set once in a constructor and exposed through readonly public
 * fields.
 */
using Selrodex.UnifiedClient.ViewModels.Models;
using System;

namespace Selrodex.UnifiedClient.SharedUI
{
    public class DrawerEventArgs : EventArgs
    {
        public readonly bool isOpen;
        public DrawerEventArgs(bool isOpen)
        {
            this.isOpen = isOpen;
        }
    }

    public class ContactsDrawerEventArgs : DrawerEventArgs
    {
        public readonly bool displayDrawerAtTop;
        public readonly bool forAddingCallParticipant;
        /// <summary>
        /// Both extra flags default to false, so a close event can pass only isOpen.
        /// </summary>
        public ContactsDrawerEventArgs(bool isOpen, bool displayDrawerAtTop = false, bool forAddingCallParticipant = false) : base(isOpen)
        {
            this.displayDrawerAtTop = displayDrawerAtTop;
            this.forAddingCallParticipant = forAddingCallParticipant;
        }
    }

    public class ChatDrawerEventArgs : DrawerEventArgs
    {
        public readonly string chatThreadId; 
        public ChatDrawerEventArgs(bool isOpen, string chatThreadId) : base(isOpen)
        {
            this.chatThreadId = chatThreadId;
        }
    }
}
