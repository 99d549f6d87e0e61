/*
 * Request body for starting a recording; it carries the upload options.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Recording.Models
{
    internal class CreateRecordingRequestBody
    {
        public SharePointUploadOptions SharePointUploadOptions { get; set; } = new SharePointUploadOptions();
    }
}
