using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="CallClientState.CallEnded"/>.
    /// </summary>
    public class CallEndedEventArgs : EventArgs
    {
        /// <summary>
        /// The call end reason.
        /// </summary>
        public readonly CallEndReason Reason;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public CallEndedEventArgs(CallEndReason reason)
        {
            Reason = reason;
        }
    }
}
