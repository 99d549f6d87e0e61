using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.Contacts;
using Selrodex.UnifiedClient.Utility.Messaging;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public enum ContactsMessageType
    {
        ContactsLoaded,
        ContactsUnloaded
    }
}
