using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="RemoteParticipant.IsMutedChanged"/>.
    /// </summary>
    public class RemoteParticipantMutedChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Whether remote participant is muted or not.
        /// </summary>
        public readonly bool IsMuted;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public RemoteParticipantMutedChangedEventArgs(bool isMuted)
        {
            IsMuted = isMuted;
        }
    }
}
