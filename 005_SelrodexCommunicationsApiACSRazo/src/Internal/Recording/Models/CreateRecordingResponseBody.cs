/*
 * Response to a start request; StartAsync reads only RecordingId, and an empty value means none.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Recording.Models
{
    internal class CreateRecordingResponseBody
    {
        public string RecordingId { get; set; } = string.Empty;
        public string RecordingState { get; set; } = string.Empty;
    }
}
