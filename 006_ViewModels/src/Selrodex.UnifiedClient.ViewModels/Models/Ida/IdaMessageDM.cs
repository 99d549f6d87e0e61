/*
 * Immutable message record: sender id and name, content and timestamp.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models.Ida;

public record IdaMessageDM(string SenderId, string SenderDisplayName, string Content, DateTimeOffset Timestamp);
