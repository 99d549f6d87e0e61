/*
 * Models a call's video recording, linked to the call by ServerCallId. It implements
 * ISharePointKnowledgeItemDM, so it appears in the collection's SharePointItems. FileSize starts
 * at -1 and Thumbnail starts null until set.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;

namespace Selrodex.UnifiedClient.ViewModels
{
    public class VideoRecordingKnowledgeItemDM : KnowledgeItemDM, ISharePointKnowledgeItemDM
    {
        public long FileSize { get; set; } = -1;
        public KnowledgeItemThumbnailDM Thumbnail { get; set; }
        public string ServerCallId { get; set; } = string.Empty;
        public string Url { get; set; } = string.Empty;
        public string DriveId { get; set; } = string.Empty;
        public bool CanReadFile { get; set; } = false;
        public bool CanWriteFile { get; set; } = false;
    }
}
