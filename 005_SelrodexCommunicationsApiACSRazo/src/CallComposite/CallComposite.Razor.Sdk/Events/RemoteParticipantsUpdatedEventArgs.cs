using System;
using System.Collections.Generic;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="CallClientState.RemoteParticipantsUpdated"/>.
    /// </summary>
    public class RemoteParticipantsUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// An enumerable of the added remote participants.
        /// </summary>
        public readonly IEnumerable<IRemoteParticipant> Added;

        /// <summary>
        /// An enumerable of the removed remote participants.
        /// </summary>
        public readonly IEnumerable<IRemoteParticipant> Removed;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public RemoteParticipantsUpdatedEventArgs(IEnumerable<IRemoteParticipant> added, IEnumerable<IRemoteParticipant> removed)
        {
            Added = added;
            Removed = removed;
        }
    }
}
