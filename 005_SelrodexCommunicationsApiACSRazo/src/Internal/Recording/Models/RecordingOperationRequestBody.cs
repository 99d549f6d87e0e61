/*
 * PATCH body that names the operation: pause, resume or stop.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Recording.Models
{
    internal class RecordingOperationRequestBody
    {
        public RecordingOperation RecordingOperation { get; set; }
    }
}
