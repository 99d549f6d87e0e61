using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="CallClientState.IsScreenSharingOnChanged"/>.
    /// </summary>
    public class IsScreenSharingOnChangedEventArgs : EventArgs
    {
        /// <summary>
        /// An indication whether the local participant has started Screen Sharing.
        /// </summary>
        public readonly bool IsScreenSharingOn;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public IsScreenSharingOnChangedEventArgs(bool isScreenSharingOn)
        {
            IsScreenSharingOn = isScreenSharingOn;
        }
    }
}
