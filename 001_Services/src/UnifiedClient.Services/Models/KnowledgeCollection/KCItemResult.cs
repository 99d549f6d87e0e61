using Selrodex.UnifiedClient.Services.Models.Graph;

namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection
{
    /// <summary>
    /// Represents the result of an operation in the Knowledge Collection service.
    /// </summary>
    public class KCItemResult
    {
        /// <summary>
        /// Gets or sets the result code of the operation.
        /// </summary>
        public KCItemResultCode Result { get; set; }

        /// <summary>
        /// Gets or sets the item type.
        /// </summary>
        public KnowledgeItemType ItemType { get; set; }

        /// <summary>
        /// Reference Id of the item from the Knowledge Network / SharePoint.
        /// </summary>
        public string? ItemReferenceId { get; set; }

        /// <summary>
        /// Gets or sets the FileName of the uploaded file.
        /// </summary>
        public string? FileName { get; set; }
        /// <summary>
        /// Gets or sets the KnowledgeItem of the uploaded file.
        /// </summary>
        public KnowledgeItem? Item { get; set; }
        /// <summary>
        /// Gets or sets the collection Id of the item.
        /// </summary>
        public string? CollectionId { get; set; }

        /// <summary>
        /// Gets or sets the list of managed metadata tags.
        /// </summary>
        public List<ManagedMetadataTag>? ManagedMetadataTags { get; set; }

        /// <summary>
        /// Gets or sets the managed metadata category.
        /// </summary>
        public ManagedMetadataCategory? ManagedMetadataCategory { get; set; }

        /// <summary>
        /// Gets or sets the Sharepoint file permissions information for updating dynamic metadata category values.
        /// </summary>
        public UpdateMetadataCategoryValuesArgs? UpdateMetadataCategoryValuesArgs { get; set; }

        /// <summary>
        /// Gets or sets the Sharepoint file permissions information for updating managed metadata tags.
        /// </summary>
        public UpdateMetadataTagsArgs? UpdateMetadataTagsArgs { get; set; }

        /// <summary>
        /// Returns the KCItemResultCode for an upload result
        /// </summary>
        public static KCItemResultCode ResultCodeForUploadResult(GraphUploadResultCode result) => result switch
        {
            GraphUploadResultCode.Success => KCItemResultCode.Success,
            GraphUploadResultCode.BadRequest => KCItemResultCode.UploadErrorBadRequest,
            GraphUploadResultCode.AccessDenied => KCItemResultCode.UploadErrorAccessDenied,
            GraphUploadResultCode.AlreadyExists => KCItemResultCode.AlreadyExists,
            _ => KCItemResultCode.GenericError,
        };

        /// <summary>
        /// Returns the KCItemResultCode for an update result
        /// </summary>
        public static KCItemResultCode ResultCodeForUpdateResult(GraphUploadResultCode result) => result switch
        {
            GraphUploadResultCode.Success => KCItemResultCode.Success,
            GraphUploadResultCode.BadRequest => KCItemResultCode.UpdateErrorBadRequest,
            GraphUploadResultCode.AccessDenied => KCItemResultCode.UpdateErrorAccessDenied,
            _ => KCItemResultCode.GenericError,
        };

        /// <summary>
        /// Returns the KCItemResultCode for a delete result
        /// </summary>
        public static KCItemResultCode ResultCodeForDeleteResult(GraphDeleteResultCode result) => result switch
        {
            GraphDeleteResultCode.Success => KCItemResultCode.Success,
            GraphDeleteResultCode.BadRequest => KCItemResultCode.DeleteErrorBadRequest,
            GraphDeleteResultCode.AccessDenied => KCItemResultCode.DeleteErrorAccessDenied,
            _ => KCItemResultCode.GenericError,
        };
    }
}
