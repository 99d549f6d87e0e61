/*
 * Pairs one affected category value with an Adding flag describing the change.
 */
namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection
{
    public class UpdateMetadataCategoryValuesArgs
    {
        public ManagedMetadataCategoryValue? AffectedCategoryValue { get; set; }

        public bool Adding { get; set; }
    }
}
