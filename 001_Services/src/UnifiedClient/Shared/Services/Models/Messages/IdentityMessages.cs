/*
 * Message types for identity being authorized, revoked or refreshed.
 */
using Selrodex.UnifiedClient.Services.Models;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public enum IdentityMessageType
    {
        Authorized,
        Revoked,
        Refreshed
    }
}
