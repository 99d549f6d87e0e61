/*
 * Reads a page of group users through System.Text.Json, mapping the OData count and next-page link
 * annotations.
 */
using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.Services.Models.Graph;

public class GraphGroupUsersResult
{
    public IEnumerable<Microsoft.Graph.User> Value { get; set; } = Array.Empty<Microsoft.Graph.User>();

    [JsonPropertyName("@odata.count")]
    public int Count { get; set; }

    [JsonPropertyName("@odata.nextLink")]
    public string NextLink { get; set; } = null!;
}
