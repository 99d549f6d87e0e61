using System;
using System.Collections.Generic;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="RemoteParticipant.VideoStreamsUpdated"/> and <see cref="CallClientState.VideoStreamsUpdated"/>.
    /// </summary>
    public class VideoStreamsUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// An enumerable of the added remote participants.
        /// </summary>
        public readonly IEnumerable<IRemoteVideoStream> Added;

        /// <summary>
        /// An enumerable of the removed remote participants.
        /// </summary>
        public readonly IEnumerable<IRemoteVideoStream> Removed;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public VideoStreamsUpdatedEventArgs(IEnumerable<IRemoteVideoStream> added, IEnumerable<IRemoteVideoStream> removed)
        {
            Added = added;
            Removed = removed;
        }
    }
}
