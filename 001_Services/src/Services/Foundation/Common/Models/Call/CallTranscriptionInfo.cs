/*
 * Immutable record pairing a server-side call identifier with a tenant identifier, compared by
 * value.
 */
namespace Selrodex.UnifiedClient.Services.Models.Call;

#pragma warning disable SA1313
public record CallTranscriptionInfo(
    string ServerCallId,
    string TenantId);
#pragma warning restore SA1313
