/*
 * Call notification codes: missed and incoming calls, deactivation, transcription and recording
 * changes, mute state, diagnostics, and remote control requests. They also cover actions opened
 * from notifications and call features being disabled, retried or restored.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models;

public enum CallNotificationCodeDM
{
    MissedCall,
    IncomingCall,
    CallDeactivated,
    CallTranscriptionEnabled,
    CallTranscriptionDisabled,
    CallRecordingStarted,
    CallRecordingStopped,
    TeamsRecordingStarted,
    TeamsRecordingStopped,
    MutedByOthers,
    Unmuted,
    UserFacingDiagnostic,
    LocalRecordingRequestReceived,
    LocalRecordingStarted,
    LocalRecordingStopped,
    MicrophoneControlRequestReceived,
    CameraControlRequestReceived,
    JoinMeetingFromNotification,
    OpenChatInCallFromNotification,
    FlashlightControlRequestReceived,
    CallFeaturesDisabled,
    CallFeaturesDisabledRetrying,
    /// <summary>
    /// Values are implicit from 0, so inserting a member renumbers every later one.
    /// </summary>
    CallFeaturesRestored,
}
