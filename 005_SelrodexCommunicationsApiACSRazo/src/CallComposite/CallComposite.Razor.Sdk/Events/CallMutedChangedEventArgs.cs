using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="CallClientState.IsMutedChanged"/>.
    /// </summary>
    public class CallMutedChangedEventArgs : EventArgs
    {
        /// <summary>
        /// An indication whether the call is muted.
        /// </summary>
        public readonly bool IsMuted;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public CallMutedChangedEventArgs(bool isMuted)
        {
            IsMuted = isMuted;
        }
    }
}
