using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="CallClientState.CaptionsLanguageChanged"/>.
    /// </summary>
    public class CaptionsLanguageChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Current caption spoken language.
        /// </summary>
        public readonly string Language;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public CaptionsLanguageChangedEventArgs(string language)
        {
            Language = language;
        }
    }
}
