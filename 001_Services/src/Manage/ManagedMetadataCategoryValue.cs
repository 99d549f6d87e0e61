using System;

namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection
{
    public class ManagedMetadataCategoryValue : ManagedMetadata
    {
        public Guid CategoryId { get; set; } = Guid.Empty;

        /// <summary>
        /// Denormalized field to make writing queries more simple
        /// </summary>
        public string CategoryName { get; set; } = string.Empty;

        public bool IsSaved { get; set; } = true;
    }
}
