namespace Selrodex.UnifiedClient.ViewModels.Models.Call;

/// <summary>
/// The <see cref="CallState"/> enum provides values that represent the current state of a call.
/// </summary>
public enum CallState
{
    Disconnected,
    Accepting,
    Connecting,
    Ringing,
    InLobby,
    Connected,
    Disconnecting
}
