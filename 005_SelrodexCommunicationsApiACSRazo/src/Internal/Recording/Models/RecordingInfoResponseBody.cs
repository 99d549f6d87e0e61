/*
 * Response of the active-recording lookup. State is read from the enum name as a string, and
 * RecordingId defaults to empty.
 */
using System.Text.Json.Serialization;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Recording.Models
{
    internal class RecordingInfoResponseBody
    {
        [JsonConverter(typeof(JsonStringEnumConverter<CallRecordingState>))]
        public CallRecordingState State { get; set; }
        public string RecordingId { get; set; } = string.Empty;
    }
}
