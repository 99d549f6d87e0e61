/*
 * Reports the result of a category values update: a response code that starts as Success, an
 * optional category and an optional error message.
 */
namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection
{
    public class UpdateManagedMetadataCategoryValuesResponse
    {
        /// <summary>
        /// A new instance reports Success until this is set otherwise.
        /// </summary>
        public UpdateManagedMetadataResponseCode ResponseCode { get; set; } = UpdateManagedMetadataResponseCode.Success;

        public ManagedMetadataCategory? Category { get; set; }

        public string? ErrorMessage { get; set; }
    }
}
