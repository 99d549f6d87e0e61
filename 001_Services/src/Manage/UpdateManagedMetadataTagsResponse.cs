/*
 * Reports the result of a tag update: a response code that starts as Success, the tags, and an
 * optional error message.
 */
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection
{
    public class UpdateManagedMetadataTagsResponse
    {
        public UpdateManagedMetadataResponseCode ResponseCode { get; set; } = UpdateManagedMetadataResponseCode.Success;

        /// <summary>
        /// Unlike the category values, this list has no default and stays null until it is
        /// assigned.
        /// </summary>
        public List<ManagedMetadataTag>? Tags { get; set; }

        public string? ErrorMessage { get; set; }
    }
}
