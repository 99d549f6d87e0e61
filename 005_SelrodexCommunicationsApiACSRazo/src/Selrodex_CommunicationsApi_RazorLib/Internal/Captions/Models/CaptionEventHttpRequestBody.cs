using System.Text.Json.Serialization;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Captions.Models;

/// <summary>
/// Multi-caption event http post request body
/// </summary>
internal class CaptionEventHttpRequestBody
{
    /// <summary>
    /// Call id
    /// </summary>
    [JsonPropertyName("callId")]
    public string CallId { get; set; } = string.Empty;

    /// <summary>
    /// Captions
    /// </summary>
    [JsonPropertyName("captions")]
    public CaptionItem[] Captions { get; set; } = Array.Empty<CaptionItem>();

    /// <summary>
    /// Tenant id
    /// </summary>
    [JsonPropertyName("tenantId")]
    public string TenantId { get; set; } = string.Empty;
}

internal class CaptionItem
{
    /// <summary>
    /// Speaker id
    /// </summary>
    [JsonPropertyName("speakerId")]
    public string SpeakerId { get; set; } = string.Empty;

    [JsonPropertyName("speakerDisplayText")]
    public string SpeakerName { get; set; } = string.Empty;

    /// <summary>
    /// Spoken language
    /// </summary>
    [JsonPropertyName("spokenLanguage")]
    public string SpokenLanguage { get; set; } = string.Empty;

    /// <summary>
    /// Spoken words in spoken language
    /// </summary>
    [JsonPropertyName("spokenText")]
    public string SpokenText { get; set; } = string.Empty;

    /// <summary>
    /// Timestamp
    /// </summary>
    [JsonPropertyName("timestamp")]
    public DateTime Timestamp { get; set; } = DateTime.MinValue;
}
