/*
 * Holds one ask result with an identifier, owner, title, value, creation time and variables.
 */
using Selrodex.UnifiedClient.Utility.Models;

namespace Selrodex.UnifiedClient.Services.Models.Ida;

public class IdaAskResult
{
    /// <summary>
    /// Each new instance gets a fresh GUID string and the current UTC time, so both are filled even
    /// when never assigned.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public string UserId { get; set; } = string.Empty;

    public string Title { get; set; } = string.Empty;

    public string Value { get; set; } = string.Empty;

    public DateTimeOffset CreatedOn { get; set; } = DateTimeOffset.UtcNow;

    public IEnumerable<SerializableKeyValuePair> Variables { get; set; } = Enumerable.Empty<SerializableKeyValuePair>();

    /// <summary>
    /// Value and Variables are left out of the text.
    /// </summary>
    public override string ToString()
    {
        return $"id: {Id}, userId: {UserId}, title: {Title}, createdOn: {CreatedOn}";
    }
}
