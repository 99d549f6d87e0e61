namespace Selrodex.UnifiedClient.ViewModels.Models.Call;

/// <summary>
/// The <see cref="ParticipantState"/> enum provides values that represent the state of a participant in a call.
/// </summary>
public enum ParticipantState
{
    Idle,
    Connecting,
    Ringing,
    Connected,
    InLobby,
    Disconnected
}
