using System.Text.Json.Serialization;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Captions.Models;

internal class TranslationHttpRequestBody
{
    /// <summary>
    /// Source language
    /// </summary>
    [JsonPropertyName("sourceLanguage")]
    public string SourceLanguage { get; set; } = string.Empty;
    
    /// <summary>
    /// Contents to translate
    /// </summary>
    [JsonPropertyName("text")]
    public string Text { get; set; } = string.Empty;

    /// <summary>
    /// Target Language
    /// </summary>
    [JsonPropertyName("targetLanguage")]
    public string TargetLanguage { get; set; } = string.Empty;
}
