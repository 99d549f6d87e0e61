namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.StateMessages;

/// <summary>
/// Updates conform to single schema for Microphone.Enabled, Camera.Enabled, Flashlight.Enabled
/// 
/// C# side uses a single HandleDataChannelMessageReceived() switch statement to process:
/// 
///     1. Public.StateUpdate (Public.StateRequest initiated)
///     1BroadCast. IsMicrophoneRequestActive === false
///     2. Public.EnableRequest
///     3. Public.DisableRequest
///     4. Public.EnableResponse
///     5. Public.DisableResponse
/// </summary>
internal class StateUpdateMessage
{
    #region serialized to Json and passed to ACS javascript SendMessage()
    public MessageType MessageType { get; }

    public int Version { get; }

    public string ParticipantId { get; }

    /// <summary>
    /// 1. Microphone.Enabled/Camera.Enabled = true/false |
    /// 2. Microphone.EnableRequest/Camera.EnableRequest = true |
    /// 3. Microphone.DisableRequest/Camera.DisableRequest = true |
    /// 4. Microphone.EnableResponse/Camera.EnableResponse = true | 
    /// 5. Microphone.DisableResponse/Camera.DisableResponse = false
    /// </summary>
    public bool IsEnabled { get; }
    #endregion

    public StateUpdateMessage(
        MessageType messageType,
        int version,
        string participantId,
        bool isEnabled)
    {
        MessageType = messageType;
        Version = version;
        ParticipantId = participantId;
        IsEnabled = isEnabled;
    }
}
