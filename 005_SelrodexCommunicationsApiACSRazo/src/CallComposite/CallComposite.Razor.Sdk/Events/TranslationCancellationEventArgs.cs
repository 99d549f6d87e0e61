using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="CallClient.TranslationReceived"/>.
    /// </summary>
    public class TranslationCancellationEventArgs : EventArgs
    {
        /// <summary>
        /// Cancellation reason of the translation stream
        /// </summary>
        public readonly CancellationErrorCode CancellationErrorCode;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public TranslationCancellationEventArgs(CancellationErrorCode cancellationErrorCode)
        {
            CancellationErrorCode = cancellationErrorCode;
        }
    }
}
