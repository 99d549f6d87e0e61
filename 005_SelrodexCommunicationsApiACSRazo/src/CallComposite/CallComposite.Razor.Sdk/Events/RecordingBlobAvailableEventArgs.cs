using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="CallClientState.RecordingBlobAvailableEventArgs"/>.
    /// </summary>
    public class RecordingBlobAvailableEventArgs : EventArgs
    {
        /// <summary>
        /// Recording ID.
        /// </summary>
        public string RecordingId { get; }

        /// <summary>
        /// SAS URI of the DWT private Azure blob access.
        /// </summary>
        public string RecordingBlobUrl { get; }

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public RecordingBlobAvailableEventArgs(string recordingId, string recordingBlobUrl)
        {
            RecordingId = recordingId;
            RecordingBlobUrl = recordingBlobUrl;
        }
    }
}
