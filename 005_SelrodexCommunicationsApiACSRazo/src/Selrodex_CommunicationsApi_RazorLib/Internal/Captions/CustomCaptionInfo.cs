namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Captions;

/// <summary>
/// Represents the properties in a caption that will be sent for the Custom Closed Captions implementation.
/// </summary>
/// <param name="Identifier">Gets the ID of the user who spoke the text of the caption.</param>
/// <param name="DisplayName">Gets the display name of the user who spoke the text of the caption.</param>
/// <param name="RecognizedLanguage">Gets the language of the recognized text of the caption in the IETF BCP 47 format.</param>
/// <param name="RecognizedText">Gets the recognized text of the caption in the RecognizedLanguage.</param>
/// <param name="ResultType">Gets the type of the recognized text of the caption.</param>
/// <param name="TranslatedLanguage">Gets the language of the optional translation of the caption in the IETF BCP 47 format.</param>
/// <param name="TranslatedText">Gets the optional translation of the caption in the TranslatedLanguage.</param>
/// <param name="Timestamp">Gets the timestamp of the recognized text of the caption.</param>
internal readonly record struct CustomCaptionInfo(
    CommunicationIdentifier Identifier,
    string DisplayName,
    string RecognizedLanguage,
    string RecognizedText,
    CaptionResultType ResultType,
    string TranslatedLanguage,
    string TranslatedText,
    DateTimeOffset Timestamp);
