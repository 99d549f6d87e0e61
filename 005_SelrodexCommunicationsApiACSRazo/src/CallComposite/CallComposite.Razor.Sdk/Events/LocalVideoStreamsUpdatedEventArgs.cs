using System;
using System.Collections.Generic;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="CallClientState.LocalVideoStreamsUpdated"/>.
    /// </summary>
    public class LocalVideoStreamsUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// An enumerable of local streams that have been added.
        /// </summary>
        public readonly IEnumerable<ILocalVideoStream> Added;

        /// <summary>
        /// An enumerable of local streams that have been removed.
        /// </summary>
        public readonly IEnumerable<ILocalVideoStream> Removed;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public LocalVideoStreamsUpdatedEventArgs(IEnumerable<ILocalVideoStream> added, IEnumerable<ILocalVideoStream> removed)
        {
            Added = added;
            Removed = removed;
        }
    }
}
