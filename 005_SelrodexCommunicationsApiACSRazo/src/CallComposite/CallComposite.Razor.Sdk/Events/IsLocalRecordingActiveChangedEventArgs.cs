using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="LocalRecordingParticipantEventsListener"/>.
    /// </summary>
    public class IsLocalRecordingActiveChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Recording ID.
        /// </summary>
        public string RecordingId { get; }

        /// <summary>
        /// Returns the value of synchronized state capture whether local recording started or stopped.
        /// </summary>
        public bool IsRecordingActive { get; }

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public IsLocalRecordingActiveChangedEventArgs(string recordingId, bool isRecordingActive)
        {
            RecordingId = recordingId;
            IsRecordingActive = isRecordingActive;
        }
    }
}
