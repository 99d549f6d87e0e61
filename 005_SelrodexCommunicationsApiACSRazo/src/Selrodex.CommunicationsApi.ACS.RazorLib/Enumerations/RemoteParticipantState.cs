/*
 * Connection states a remote participant can be in, from Idle through Disconnected.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public enum RemoteParticipantState
{
    Idle,
    Connecting,
    Ringing,
    Connected,
    Hold,
    InLobby,
    EarlyMedia,
    Disconnected
}
