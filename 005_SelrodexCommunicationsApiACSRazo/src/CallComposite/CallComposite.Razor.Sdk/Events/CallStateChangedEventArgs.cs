using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="CallClientState.StateChanged"/>.
    /// </summary>
    public class CallStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// State of the call.
        /// </summary>
        public readonly CallState State;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public CallStateChangedEventArgs(CallState state)
        {
            State = state;
        }
    }
}
