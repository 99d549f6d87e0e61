using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="RemoteParticipant.StateChanged"/>.
    /// </summary>
    public class RemoteParticipantStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The state of a remote participant in a call.
        /// </summary>
        public readonly RemoteParticipantState State;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public RemoteParticipantStateChangedEventArgs(RemoteParticipantState state)
        {
            State = state;
        }
    }
}
