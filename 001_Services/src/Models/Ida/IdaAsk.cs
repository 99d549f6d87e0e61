/*
 * Holds the input text and key-value variables of a request; both start empty rather than null.
 */
using Selrodex.UnifiedClient.Utility.Models;

namespace Selrodex.UnifiedClient.Services.Models.Ida;

public class IdaAsk
{
    public string Input { get; set; } = string.Empty;
    public IEnumerable<SerializableKeyValuePair> Variables { get; set; } = Enumerable.Empty<SerializableKeyValuePair>();
}
