namespace Selrodex.CommunicationsApi.ACS.RazorLib;

/// <summary>
/// Why a call ended: the SIP-like code and its sub code.
/// </summary>
public record CallEndReason(int Code, int SubCode);
