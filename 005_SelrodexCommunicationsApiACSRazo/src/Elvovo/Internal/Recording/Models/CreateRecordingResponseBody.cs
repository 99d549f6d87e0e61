/*
 * Holds the target drive id and folder path sent when a recording is created; both default to
 * empty.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Recording.Models
{
    internal class SharePointUploadOptions
    {
        public string DriveId { get; set; } = string.Empty;
        public string DriveItemFolderPath { get; set; } = string.Empty;
    }
}
