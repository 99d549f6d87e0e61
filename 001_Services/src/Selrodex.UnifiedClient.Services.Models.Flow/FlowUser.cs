using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.Services.Models.Flow;

public class FlowUser
{
    /// <summary>
    /// Maps the JSON "id" property onto UserId when System.Text.Json serializes or reads it.
    /// </summary>
    [JsonPropertyName("id")]
    public string UserId { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string Email { get; set; } = string.Empty;
}
