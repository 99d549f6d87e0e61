using System;
using System.Collections.Generic;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="CallClientState.SpotlightChanged"/>.
    /// </summary>
    public class SpotlightChangedEventArgs : EventArgs
    {
        /// <summary>
        /// List of the participants, whose views are included in the added for the local user.
        /// </summary>
        public readonly IEnumerable<SpotlightedParticipant> Added;
        /// <summary>
        /// List of the participants, whose views are not included in the remove for the local user.
        /// </summary>
        public readonly IEnumerable<SpotlightedParticipant> Removed;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public SpotlightChangedEventArgs(IEnumerable<SpotlightedParticipant> added, IEnumerable<SpotlightedParticipant> removed)
        {
            Added = added;
            Removed = removed;
        }
    }
}
