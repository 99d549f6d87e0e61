/*
 * Pairs a message type with a sequence of contacts; the constructor parameter is non-nullable, yet
 * the property is declared nullable, so readers check it.
 */
using Selrodex.UnifiedClient.Services.Models.Contacts;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public class ContactsMessage
    {
        public ContactsMessage(ContactsMessageType type, IEnumerable<Contact> contacts)
        {
            Type = type;
            Contacts = contacts;
        }

        public ContactsMessageType Type { get; }
        public IEnumerable<Contact>? Contacts { get; }
    }
}
