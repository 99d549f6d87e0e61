/*
 * Newtonsoft.Json shapes for a Graph search response, generic over the kind of resource returned.
 * The nesting runs SearchDtoResponse.Value, then DriveSearchValue.HitsContainers, then
 * HitsContainer.Hits, then GraphSearchHit.Resource. T is DriveItemResource for file results and
 * EmailItemResource for message results. Absent strings and lists default to empty values, so a
 * missing level reads as empty, not null.
 */
using Newtonsoft.Json;

namespace Selrodex.UnifiedClient.Services.Models.Graph;

/// <summary>
/// Total and MoreResultsAvailable describe this container only; paging decisions read
/// MoreResultsAvailable.
/// </summary>
public class HitsContainer<T> //Used for both Email and Drive search
{
    [JsonProperty("hits")]
    public List<GraphSearchHit<T>> Hits { get; init; } = new();

    [JsonProperty("total")]
    public int Total { get; init; }

    [JsonProperty("moreResultsAvailable")]
    public bool MoreResultsAvailable { get; init; }
}

/// <summary>
/// The drive id under parentReference together with the item id is what locates the file in its
/// drive.
/// </summary>
public class DriveItemResource : IResource
{
    [JsonProperty("@odata.type")]
    public string OdataType { get; init; } = string.Empty;

    [JsonProperty("id")]
    public string Id { get; init; } = string.Empty;

    [JsonProperty("createdBy")]
    public CreatedBy CreatedBy { get; init; } = new();

    /// <summary>
    /// DateTime.MinValue marks a result without "lastModifiedDateTime".
    /// </summary>
    [JsonProperty("lastModifiedDateTime")]
    public DateTime LastModifiedDateTime { get; init; } = DateTime.MinValue;

    [JsonProperty("name")]
    public string Name { get; init; } = string.Empty;

    [JsonProperty("parentReference")]
    public ParentReference ParentReference { get; init; } = new();
}

/// <summary>
/// These properties have no JsonProperty names. Newtonsoft falls back to case-insensitive name
/// matching, so camelCase keys such as "subject" still bind.
/// </summary>
public class EmailItemResource : IResource
{
    [JsonProperty("@odata.type")]
    public string OdataType { get; init; } = string.Empty;

    public DateTime ReceivedDateTime { get; init; }

    public DateTime SentDateTime { get; init; }

    public string Subject { get; init; } = string.Empty;

    public string BodyPreview { get; init; } = string.Empty;

    public From From { get; init; } = new();

    public string WebLink { get; init; } = string.Empty;

    public bool HasAttachments { get; init; }
}

public class From
{
    public Person EmailAddress { get; init; } = new();
}

public class Person
{
    public string Address { get; init; } = string.Empty;
}

public class GraphSearchHit<T>
{
    [JsonProperty("rank")]
    public int Rank { get; init; }

    /// <summary>
    /// default! leaves Resource null if a hit has no "resource", even though T is declared
    /// non-nullable.
    /// </summary>
    [JsonProperty("resource")]
    public T Resource { get; init; } = default!;
}

public class CreatedBy
{
    [JsonProperty("user")]
    public User User { get; init; } = new();
}

/// <summary>
/// Search-result user holding only the email address. It is separate from Microsoft.Graph.User.
/// </summary>
public class User
{
    [JsonProperty("email")]
    public string Email { get; init; } = string.Empty;
}

public class ParentReference
{
    [JsonProperty("driveId")]
    public string DriveId { get; init; } = string.Empty;
}

public class DriveSearchValue<T>
{
    [JsonProperty("hitsContainers")]
    public List<HitsContainer<T>> HitsContainers { get; init; } = new();
}

public class SearchDtoResponse<T>
{
    [JsonProperty("value")]
    public List<DriveSearchValue<T>> Value { get; init; } = new();
}
