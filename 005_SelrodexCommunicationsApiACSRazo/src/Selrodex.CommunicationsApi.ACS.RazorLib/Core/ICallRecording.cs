/*
 * Contract for controlling call recording: start it with options, then pause, resume or stop it.
 * Separate flags report the ACS and Teams recording sides, alongside an overall started flag.
 * Three events report changes to activity, to request state and to the recordings.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public interface ICallRecording
{
    bool IsAcsRecordingActive { get; }

    bool IsAcsRecordingStarted { get; }

    bool IsEnabled { get; } // Admin status of current user

    bool IsRecordingStarted { get; }

    bool IsTeamsRecordingActive { get; }

    bool IsTeamsRecordingStarted { get; }

    RecordingRequestState RecordingRequestState { get; }

    event EventHandler? IsRecordingActiveChanged;

    event EventHandler RecordingRequestStateChanged;

    event EventHandler? RecordingsUpdated;

    Task PauseAsync();

    Task ResumeAsync();

    Task<bool> StartAsync(StartCallRecordingOptions startCallRecordingOptions);

    Task StopAsync();
}
