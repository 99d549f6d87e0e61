using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="CallClientState.TotalParticipantCountChanged"/>.
    /// </summary>
    public class TotalParticipantCountChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Indicates the total number of participants present in the call.
        /// </summary>
        public readonly int TotalParticipantCount;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public TotalParticipantCountChangedEventArgs(int totalParticipantCount)
        {
            TotalParticipantCount = totalParticipantCount;
        }
    }
}
