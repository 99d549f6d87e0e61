/*
 * Holds a language and its text as an immutable record, serialized to and from JSON under the
 * names "language" and "text".
 */
using System.Text.Json.Serialization;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Captions.Models;

internal record TranslationResult(
    /// <summary>
    /// Language
    /// </summary>
    [property: JsonPropertyName("language")]
    string Language,

    /// <summary>
    /// Result
    /// </summary>
    [property: JsonPropertyName("text")]
    string Text);
