/*
 * Newtonsoft.Json shapes for reading a search response in the Elasticsearch layout. The top object
 * holds a "hits" block, and that block holds the total and an array of hits. Each hit carries the
 * stored document under "_source" and highlight fragments under "highlight". ContentHighlights
 * stands apart as a plain field and segments pair. Defaults mean absent strings read as empty and
 * absent arrays as empty lists.
 */
using Newtonsoft.Json;

namespace Selrodex.UnifiedClient.Services.Models.Content;

public class ContentHighlights
{
    public string Field { get; set; } = string.Empty;

    public string Segments { get; set; } = string.Empty;
}

/// <summary>
/// Root of the response. Only "hits" is mapped, so any other top-level member is ignored when
/// deserialising.
/// </summary>
public class WorkspaceElasticsearchDtoResponse
{
    [JsonProperty("hits")]
    public Hits Hits { get; set; } = new ();
}

public class Hits
{
    [JsonProperty("total")]
    public int Total { get; init; }

    /// <summary>
    /// The JSON key "hits" appears twice in the nesting. Here it is the inner array, while the
    /// outer "hits" is the Hits object itself.
    /// </summary>
    [JsonProperty("hits")]
    public List<Hit> HitArray { get; set; } = new();
}

/// <summary>
/// Source and Highlights stay null when a hit lacks "_source" or "highlight", so callers must check
/// both before use.
/// </summary>
public class Hit
{
    [JsonProperty("_source")]
    public Source? Source { get; init; }

    [JsonProperty("highlight")]
    public Highlight? Highlights { get; init; }
}

public class Source
{
    [JsonProperty("ecm:uuid")]
    public string Id { get; init; } = string.Empty;

    [JsonProperty("ecm:title")]
    public string Name { get; init; } = string.Empty;

    [JsonProperty("dc:creator")]
    public string Author { get; init; } = string.Empty;

    [JsonProperty("ecm:path")]
    public string Path { get; init; } = string.Empty;

    [JsonProperty("ecm:primaryType")]
    public string Type { get; init; } = string.Empty;

    /// <summary>
    /// DateTime.MinValue marks a document that came back without "dc:modified".
    /// </summary>
    [JsonProperty("dc:modified")]
    public DateTime ModifiedTime { get; init; } = DateTime.MinValue;

    [JsonProperty("ls-transcript:participants")]
    public string Participants { get; init; } = string.Empty;
}

/// <summary>
/// Each list collects the fragments returned for one indexed field, and stays empty when that field
/// had no match.
/// </summary>
public class Highlight
{
    [JsonProperty("ecm:binarytext")]
    public List<string> BinaryText { get; init; } = new();
    [JsonProperty("file:content.name")]
    public List<string> Name { get; init; } = new();
    [JsonProperty("ecm:tag")]
    public List<string> Tag { get; init; } = new();
    [JsonProperty("dc:description.fulltext")]
    public List<string> Description { get; init; } = new();
    [JsonProperty("note:note.fulltext")]
    public List<string> Text { get; init; } = new();
    [JsonProperty("ls-common:ls-metadata-list.full.fulltext")]
    public List<string> ImportedMetadata { get; init; } = new();
}
