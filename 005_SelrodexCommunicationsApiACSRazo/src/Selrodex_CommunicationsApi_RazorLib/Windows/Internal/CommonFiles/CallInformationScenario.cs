namespace Selrodex.CommunicationsApi.ACS.RazorLib;

/// <summary>
/// Represents the type of call.
/// </summary>
public enum CallInformationScenario
{
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
    /// <summary>
    /// A peer to peer call.
    /// </summary>
    P2P = 0,

    /// <summary>
    /// A multiparty call.
    /// </summary>
    Multiparty = 1,

    /// <summary>
    /// An unknown call type.
    /// </summary>
    Unknown = 2
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
}
