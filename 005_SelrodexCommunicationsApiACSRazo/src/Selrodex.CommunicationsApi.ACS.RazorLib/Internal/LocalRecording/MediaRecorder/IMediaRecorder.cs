using Selrodex.CommunicationsApi.ACS.RazorLib;
using Microsoft.JSInterop;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.LocalRecording.MediaRecorder;

internal interface IMediaRecorder : IAsyncDisposable
{
    public const int DefaultTimesliceMs = 500;

    #region DocumentedCanUseValues
    /// <summary>
    /// The state of the recording device.
    /// 'inactive' means no media capture is occurring
    /// 'recording' means media capture is currently ongoing.
    /// 'paused' means media capture is currently paused
    /// </summary>
    bool IsRecordingActive { get; }

    /// <summary>
    /// Prevent Simultaneous Execution of:
    /// Start()
    /// Stop()
    /// </summary>
    MediaRecorderRequestState RequestState { get; }
    #endregion

    event EventHandler<IsRecordingActiveChangedEventArgs> IsRecordingActiveChanged;

    event EventHandler RecordingRequestStateChanged;

    event EventHandler<RecordingBlobAvailableEventArgs> RecordingBlobAvailable;

    Task<string> StartAsync(int timesliceMs = DefaultTimesliceMs);

    Task StopAsync();
}
