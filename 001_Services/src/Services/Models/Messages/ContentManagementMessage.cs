/*
 * Carries a content operation as one message type and item type plus many optional fields: a drive
 * item, an item reference, an untyped context object, an analysis, a location, a file name and
 * URL, file info, and separate result codes for upload, update and delete. Only the two types are
 * required; each result code defaults to UnknownError, the strings to empty and the rest to null.
 * All values are fixed at construction.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services.Models.AI.ComputerVision;
using Selrodex.UnifiedClient.Services.Models.Graph;
using Microsoft.Graph;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public class ContentManagementMessage
    {
        /// <summary>
        /// Callers pass only the values that fit the operation, typically by named arguments;
        /// anything left out keeps its default.
        /// </summary>
        public ContentManagementMessage(ContentManagementMessageType type, ContentManagementItemType itemType, DriveItem? driveItem = null, string itemReference = "", object context = null, CVAnalysis? cvAnalysis = null, GeoCoordinate location = null, string fileName = "", string fileUrl = "", GraphUploadResultCode uploadErrorReason = GraphUploadResultCode.UnknownError, GraphUpdateResultCode updateResultCode = GraphUpdateResultCode.UnknownError, GraphDeleteResultCode deleteResultCode = GraphDeleteResultCode.UnknownError, ContentManagementFileInfo? fileInfo = null)
        {
            Type = type;
            ItemType = itemType;
            DriveItem = driveItem;
            ItemReference = itemReference;
            Context = context;
            CVAnalysis = cvAnalysis;
            Location = location;
            FileName = fileName;
            FileUrl = fileUrl;
            UploadErrorReason = uploadErrorReason;
            UpdateResult = updateResultCode;
            DeleteResult = deleteResultCode;
            Info = fileInfo;
        }

        /// <summary>
        /// The property names differ from their parameters: uploadErrorReason becomes
        /// UploadErrorReason, updateResultCode becomes UpdateResult, deleteResultCode becomes
        /// DeleteResult and fileInfo becomes Info.
        /// </summary>
        public GraphUploadResultCode UploadErrorReason { get; }
        public GraphUpdateResultCode UpdateResult { get; }
        public GraphDeleteResultCode DeleteResult { get; }
        public ContentManagementMessageType Type { get; }
        public ContentManagementItemType ItemType { get; }
        public DriveItem? DriveItem { get; }
        public string ItemReference { get; }
        /// <summary>
        /// Typed as object, so readers must cast it to whatever the sender passed.
        /// </summary>
        public object Context { get; }
        public CVAnalysis? CVAnalysis { get; }
        public GeoCoordinate Location { get; }
        public string FileName { get; }
        public string FileUrl { get; }
        public ContentManagementFileInfo? Info { get; }
    }
}
