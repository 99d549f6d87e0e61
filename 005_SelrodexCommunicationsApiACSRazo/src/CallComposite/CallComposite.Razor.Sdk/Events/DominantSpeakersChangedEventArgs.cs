using System;
using System.Collections.Generic;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="CallClientState.DominantSpeakersChanged"/>.
    /// </summary>
    public class DominantSpeakersChangedEventArgs : EventArgs
    {
        /// <summary>
        /// An collection of dominant speakers' identifier(s).
        /// </summary>
        public readonly IReadOnlyList<string> DominantSpeakers;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public DominantSpeakersChangedEventArgs(IReadOnlyList<string> dominantSpeakers)
        {
            DominantSpeakers = dominantSpeakers;
        }
    }
}
