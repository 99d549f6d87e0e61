namespace Selrodex.CommunicationsApi.ACS.RazorLib;

/// <summary>
/// Synchronizes LocalRecording API calls.
/// </summary>
public enum LocalRecordingRequestState
{
    Idle,

    /// <summary>
    /// After 'IMediaRecorder' class is publicly available for creation (ACS DataChannel message from recorder),
    /// Prevent any more calls to StartLocalRecordingAsync() until IMediaRecorder.StartRequestState != Idle.
    /// </summary>
    StartRequested,
    
    /// <summary>
    /// After 'IMediaRecorder' class is publicly available for destruction via StopLocalRecordingAsync() API call,
    /// Prevent any more calls to IMediaRecorder.StopAsync() until IMediaRecorder.StopRequestState != Idle.
    /// </summary>
    StopRequested,
}
