using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="RemoteParticipant.DisplayNameChanged"/>.
    /// </summary>
    public class DisplayNameChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The display name of the remote participant.
        /// </summary>
        public readonly string DisplayName;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public DisplayNameChangedEventArgs(string displayName)
        {
            DisplayName = displayName;
        }
    }
}
