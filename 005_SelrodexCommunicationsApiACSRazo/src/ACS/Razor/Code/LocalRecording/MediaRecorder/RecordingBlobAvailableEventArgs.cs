/*
 * Immutable event data pairing a recording id with the URL of a recorded data blob, passed from
 * the media recorder up to the call recording.
 */
using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.LocalRecording.MediaRecorder;

public class RecordingBlobAvailableEventArgs : EventArgs
{
    public string RecordingId { get; }
    public string RecordingBlobUrl { get; }

    public RecordingBlobAvailableEventArgs(
        string recordingId,
        string recordingBlobUrl)
    {
        RecordingId = recordingId;
        RecordingBlobUrl = recordingBlobUrl;
    }
}
