/*
 * Contract for recording the call locally. StartAsync chooses which sources are captured: local
 * audio, remote audio and screen share. The Is* flags report that choice, and recorded data
 * arrives through RecordingBlobDataAvailable.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public interface ILocalCallRecording
{
    string? ActiveRecordingId { get; }
    bool IsLocalAudio { get; }
    bool IsLocalRecordingActive { get; }
    bool IsRemoteAudio { get; }
    bool IsScreenShare { get; }

    /// <summary>
    /// Prevent Simultaneous Execution of:
    /// StartLocalRecordingAsync()
    /// StopLocalRecordingAsync()
    /// </summary>
    LocalRecordingRequestState RecordingRequestState { get; }

    event EventHandler<IsLocalRecordingActiveChangedEventArgs> IsLocalRecordingActiveChanged;

    event EventHandler RecordingRequestStateChanged;

    event EventHandler<RecordingBlobAvailableEventArgs> RecordingBlobDataAvailable;

    /// <summary>
    /// Called with no arguments, both audio sources are captured and screen share is left out.
    /// </summary>
    Task<bool> StartAsync(bool localAudio = true, bool remoteAudio = true, bool screenShare = false);

    Task StopAsync();
}
