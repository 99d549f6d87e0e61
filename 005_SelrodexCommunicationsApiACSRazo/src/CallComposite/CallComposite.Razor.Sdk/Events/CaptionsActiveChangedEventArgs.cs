using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="CallClientState.IsCaptionsActiveChanged"/>.
    /// </summary>
    public class CaptionsActiveChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Indicates whether captions is active.
        /// </summary>
        public readonly bool IsActive;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public CaptionsActiveChangedEventArgs(bool isActive)
        {
            IsActive = isActive;
        }
    }
}
