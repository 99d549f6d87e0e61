using System;
using System.Collections.Generic;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="CallClient.CaptionsReceived"/>.
    /// </summary>
    public class CaptionsReceivedEventArgs : EventArgs
    {
        private readonly Dictionary<string, Caption> _captions = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Dictionary of captions, keyed by caption language.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyDictionary<string, Caption> Captions => _captions.AsReadOnly();

        /// <summary>
        /// User's display name, for the participant who is speaking.
        /// </summary>
        public readonly string DisplayName;

        /// <summary>
        /// Communication identifier.
        /// </summary>
        public readonly CommunicationIdentifier Identifier;

        /// <summary>
        /// Indicates whether the participant who is speaking is local.
        /// </summary>
        public readonly bool IsLocal;

        /// <summary>
        /// Indicates the result type of the caption. Useful for indicating in-progress vs. completed captions.
        /// </summary>
        public readonly CaptionResultType ResultType;

        /// <summary>
        /// Timestamp.
        /// </summary>
        public readonly DateTime Timestamp;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public CaptionsReceivedEventArgs(ICollection<Caption> captions, string displayName, CommunicationIdentifier identifier, bool isLocal, CaptionResultType resultType, DateTime timestamp)
        {
            DisplayName = displayName;
            Identifier = identifier;
            IsLocal = isLocal;
            ResultType = resultType;
            Timestamp = timestamp;

            foreach (var caption in captions)
            {
                _captions.TryAdd(caption.Language, caption);
            }
        }

        /// <summary>
        /// Returns the caption for the specified language. The specified language can be a valid speech recognition language,
        /// or a valid text translation language.
        /// </summary>
        public Caption? GetCaptionForLanguage(string language)
        {
            if (_captions.TryGetValue(language, out Caption userLanguageCaption))
            {
                return userLanguageCaption;
            }

            // Since actual captions could be using a different language code (e.g. "es-us" instead of "es"),
            // we need to try to map between the codes in order to try to match the captions correctly.
            if (Language.MapSpeechLanguageCodeToTranslationCode(language) is string mappedCode)
            {
                if (_captions.TryGetValue(mappedCode, out Caption mappedLanguageCaption))
                {
                    return mappedLanguageCaption;
                }

                // We want to avoid mapping text translation code back to a speech recognition code that has
                // multiple matches for it (e.g. "en-us" and "en-gb"), so we don't want to just map the translation
                // code back into a speech recognition code as a general solution. Instead we'll loop the captions
                // to try to match the captions back to the text translation code.
                foreach (var keyValuePair in _captions)
                {
                    if (Language.MapSpeechLanguageCodeToTranslationCode(keyValuePair.Key) is string value
                        && value == mappedCode)
                    {
                        return keyValuePair.Value;
                    }
                }
            }

            return null;
        }
    }
}
