/*
 * Extends managed metadata with an IsSaved flag that starts true.
 */
namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection
{
    public class ManagedMetadataTag : ManagedMetadata
    {
        public bool IsSaved { get; set; } = true;
    }
}
