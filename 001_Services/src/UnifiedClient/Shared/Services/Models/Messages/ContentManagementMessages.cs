/*
 * Message types for content management results, each operation paired with its error, and the
 * kinds of item managed.
 */
using Selrodex.UnifiedClient.Services.Models.Content;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public enum ContentManagementMessageType
    {
        ItemUploaded,
        ErrorUploadingItem,
        ItemRenamed,
        ErrorRenamingItem,
        ItemDeleted,
        ErrorDeletingItem,
        GotFileInfo,
        FailedToGetFileInfo
    }

    public enum ContentManagementItemType
    {
        /// <summary>
        /// Unknown is 0, so it is the default value.
        /// </summary>
        Unknown = 0,
        Image = 1,
        VideoRecording = 2,
        File = 3
    }
}
