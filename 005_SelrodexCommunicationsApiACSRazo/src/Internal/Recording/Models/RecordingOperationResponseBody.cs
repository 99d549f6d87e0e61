/*
 * PATCH response body; callers treat a Status of 200 to 299 as success.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Recording.Models
{
    internal class RecordingOperationResponseBody
    {
        public int Status { get; set; }
        public string ReasonPhrase { get; set; } = string.Empty;
    }
}
