/*
 * Maps a CallState to a localized status label, where some pairs of states share one label and any
 * state not listed falls back to Unknown.
 */
using Resources = Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;

public static class CallStateUtility
{
    public static string GetCallStateDisplayString(CallState state)
    {
        // For example, Accepting shows the same text as Connecting, and Disconnected shows the
        // Disconnecting text.
        return state switch
        {
            CallState.Connecting or CallState.Accepting => Resources.Strings.Connecting,
            CallState.Disconnecting or CallState.Disconnected => Resources.Strings.Disconnecting,
            CallState.Ringing => Resources.Strings.Ringing,
            CallState.InLobby => Resources.Strings.InLobby,
            _ => Resources.Strings.Unknown,
        };
    }
}
