/*
 * Event-argument types for recording events. Each carries a recording id plus either a blob URL or
 * an active flag, set once in its constructor and exposed read-only.
 */
using System;

namespace Selrodex.UnifiedClient.Services.MediaRecorder
{
    public class RecordingBlobAvailableEventArgs : EventArgs
    {
        public string RecordingId { get; }
        public string RecordingBlobUrl { get; }

        public RecordingBlobAvailableEventArgs(string recordingId, string recordingBlobUrl)
        {
            RecordingId = recordingId;
            RecordingBlobUrl = recordingBlobUrl;
        }
    }

    public class IsRecordingActiveChangedEventArgs : EventArgs
    {
        public string RecordingId { get; }
        public bool IsRecordingActive { get; }

        public IsRecordingActiveChangedEventArgs(string recordingId, bool isRecordingActive)
        {
            RecordingId = recordingId;
            IsRecordingActive = isRecordingActive;
        }
    }
}
