/*
 * Public enum of call states with explicit values 0 to 9; None is 0, so an unset CallState reads
 * as None.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

/// <summary>
/// Describes the current call state.
/// </summary>
public enum CallState
{
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
    None = 0,
    Connecting = 1,
    Ringing = 2,
    Connected = 3,
    LocalHold = 4,
    RemoteHold = 5,
    InLobby = 6,
    Disconnecting = 7,
    Disconnected = 8,
    EarlyMedia = 9
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
}
