using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="CallClientState.IsIncomingAudioMutedChanged"/>.
    /// </summary>
    public class IncomingAudioMutedChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Queries whether call's incoming audio is muted.
        /// </summary>
        public readonly bool IsIncomingAudioMuted;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public IncomingAudioMutedChangedEventArgs(bool isIncomingAudioMuted)
        {
            IsIncomingAudioMuted = isIncomingAudioMuted;
        }
    }
}
