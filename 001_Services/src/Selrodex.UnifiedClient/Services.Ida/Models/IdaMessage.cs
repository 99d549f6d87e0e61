/*
 * Immutable chat message record: identifiers, sender name, content and timestamp.
 */
namespace Selrodex.UnifiedClient.Services.Models.Ida;

public record IdaMessage(string Id, string SenderId, string SenderDisplayName, string Content, DateTimeOffset Timestamp)
{
}
