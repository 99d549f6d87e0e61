/*
 * Message types signalling that contacts have been loaded or unloaded.
 */
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.Contacts;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public enum ContactsMessageType
    {
        ContactsLoaded,
        ContactsUnloaded
    }
}
