/*
 * Immutable event data raised by the media recorder when the recording named by RecordingId starts
 * or stops, carrying the new active flag.
 */
using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.LocalRecording.MediaRecorder;

public class IsRecordingActiveChangedEventArgs : EventArgs
{
    public string RecordingId { get; }
    public bool IsRecordingActive { get; }

    public IsRecordingActiveChangedEventArgs(
        string recordingId,
        bool isRecordingActive)
    {
        RecordingId = recordingId;
        IsRecordingActive = isRecordingActive;
    }
}
