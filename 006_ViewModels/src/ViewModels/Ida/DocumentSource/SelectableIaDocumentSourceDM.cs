/*
 * Identifies one selected document source by Id. Equality and hashing use Id alone, so a HashSet
 * holds one entry per source. The name is left out of JSON and returned by ToString.
 */
using Newtonsoft.Json;

namespace Selrodex.UnifiedClient.ViewModels
{
    public class SelectableIaDocumentSourceDM
    {
        public string Id { get; set; } = string.Empty;

        [JsonIgnore]
        public string NameRef { get; set; } = string.Empty;

        public override bool Equals(object? obj)
        {
            return (obj as SelectableIaDocumentSourceDM)?.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string? ToString()
        {
            return NameRef;
        }
    }
}
