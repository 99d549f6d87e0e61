namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.LocalRecording.MediaRecorder;

/// <summary>
/// A sychronization fiasco occurs when Start()/Stop() execute simultaneously while StartResponse/StopResponse are pending.
/// </summary>
public enum MediaRecorderRequestState
{
    Idle,
    StartRequested,
    StopRequested
}
