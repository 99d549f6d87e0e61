using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="CallAgent.IncomingCallReceived"/>.
    /// </summary>
    public class IncomingCallEventArgs : EventArgs
    {
        /// <summary>
        /// The incoming call object.
        /// </summary>
        public readonly IIncomingCall IncomingCall;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public IncomingCallEventArgs(IIncomingCall incomingCall)
        {
            IncomingCall = incomingCall;
        }
    }
}
