using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="CallClientState.DataChannelMessageReady"/>.
    /// </summary>
    public class DataChannelMessageReadyEventArgs : EventArgs
    {
        /// <summary>
        /// ReliableDataChannel Id send to.
        /// </summary>
        public readonly int ChannelId;

        /// <summary>
        /// Identifier of the message sender.
        /// </summary>
        public readonly string SenderId;

        /// <summary>
        /// Payload send with the event to the recipient.
        /// </summary>
        public readonly string Message;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public DataChannelMessageReadyEventArgs(int channelId, string senderId, string message)
        {
            ChannelId = channelId;
            SenderId = senderId;
            Message = message;
        }
    }
}
