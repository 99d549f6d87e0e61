using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="RemoteVideoStream.InitializationStateChanged"/>
    /// </summary>
    public class RemoteVideoStreamInitializationStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Video stream initialization state for a remote participant.
        /// Used to enable video stream specific participant UX indicators.
        /// </summary>
        public readonly RemoteVideoStreamInitializationState InitializationState;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public RemoteVideoStreamInitializationStateChangedEventArgs(RemoteVideoStreamInitializationState initializationState)
        {
            InitializationState = initializationState;
        }
    }
}
