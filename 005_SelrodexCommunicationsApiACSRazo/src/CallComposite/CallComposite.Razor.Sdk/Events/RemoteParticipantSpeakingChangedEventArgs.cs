using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="RemoteParticipant.IsSpeakingChanged"/>.
    /// </summary>
    public class RemoteParticipantSpeakingChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Whether remote participant is currently speaking or not.
        /// </summary>
        public readonly bool IsSpeaking;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public RemoteParticipantSpeakingChangedEventArgs(bool isSpeaking)
        {
            IsSpeaking = isSpeaking;
        }
    }
}
