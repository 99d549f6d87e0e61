/*
 * Pairs one affected tag with an Adding flag describing the change.
 */
namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection
{
    public class UpdateMetadataTagsArgs
    {
        public ManagedMetadataTag? AffectedTag { get; set; }

        public bool Adding { get; set; }
    }
}
