/*
 * Describes a call waiting to be answered, with optional extra context data.
 */
namespace Selrodex.UnifiedClient.Services.Models.Call;

/// <summary>
/// Context defaults to null when the caller does not supply it.
/// </summary>
public record IncomingCallInfo(string CallId, string CallerId, string CallerName, object Context = null);
