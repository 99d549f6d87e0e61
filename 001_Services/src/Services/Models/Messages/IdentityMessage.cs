/*
 * Record with a message type and an identity that starts as a new default Identity, so it is not
 * null unless set so.
 */
using Selrodex.UnifiedClient.Services.Models.Identity;

namespace Selrodex.UnifiedClient.Services.Messages;

public record IdentityMessage
{
    public IdentityMessageType Type { get; init; }
    public Identity Identity { get; init; } = new();
}
