using System;

namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Event information for <see cref="CallClient.TranslationReceived"/>.
    /// </summary>
    public class TranslationRecognitionEventArgs : EventArgs
    {
        /// <summary>
        /// Detected recognized language.
        /// </summary>
        public readonly string RecognizedLanguage;

        /// <summary>
        /// Text result of the speech recognized.
        /// </summary>
        public readonly string RecognizedText;

        /// <summary>
        /// Specified translated language.
        /// </summary>
        public readonly string TranslatedLanguage;

        /// <summary>
        /// Translation of the recognized text.
        /// </summary>
        public readonly string TranslatedText;

        /// <summary>
        /// Timestamp generated when Speech Recognizer recognized a speech segment.
        /// </summary>
        public readonly DateTimeOffset Timestamp;

        /// <summary>
        /// Constructor for event arguments.
        /// </summary>
        public TranslationRecognitionEventArgs(
            string recognizedLanguage,
            string recognizedText,
            string translatedLanguage,
            string translatedText,
            DateTimeOffset timestamp)
        {
            RecognizedLanguage = recognizedLanguage;
            RecognizedText = recognizedText;
            TranslatedLanguage = translatedLanguage;
            TranslatedText = translatedText;
            Timestamp = timestamp;
        }
    }
}
