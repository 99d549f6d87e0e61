namespace Selrodex.CommunicationsApi.ACS.RazorLib;

/// <summary>
/// C# DataChannel reservedChannelIds
/// reservedChannelIds can be duplicated in typescript/acs.modules.js Javascript
/// </summary>
public static class DataChannelReservedChannelIds
{
    public const int RemoteParticipantControl = 1100;
    public const int RemoteParticipantControlCapabilities = 1101;
    public const int RemoteParticipantControlMicrophoneStateManager = 1102;
    public const int RemoteParticipantControlCameraStateManager = 1103;
    public const int RemoteParticipantControlFlashlightStateManager = 1104;

    public const int LocalRecordingParticipantStateManager = 1200;

    public const int CustomClosedCaptions = 1000;

    /// <summary>
    /// Can be removed should an alternate way to Notify Participant Changes be implemented.
    /// </summary>
    public const int CallRecordingNotificationsTemporaryFix = 9999;
}
