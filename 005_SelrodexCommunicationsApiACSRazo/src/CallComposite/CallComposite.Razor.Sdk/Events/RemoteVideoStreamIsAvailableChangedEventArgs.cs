using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="RemoteVideoStream.IsAvailableChanged"/>
    /// </summary>
    public class RemoteVideoStreamIsAvailableChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Indicates whether remote participant is Sending or not in a video stream.
        /// </summary>
        public readonly bool IsAvailable;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public RemoteVideoStreamIsAvailableChangedEventArgs(bool isAvailable)
        {
            IsAvailable = isAvailable;
        }
    }
}
