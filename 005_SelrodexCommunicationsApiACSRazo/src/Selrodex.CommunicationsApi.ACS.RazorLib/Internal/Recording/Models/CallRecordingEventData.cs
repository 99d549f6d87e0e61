/*
 * JSON model for a recording event: an optional recording id and the recording state, mapped by
 * the camelCase keys.
 */
using System.Text.Json.Serialization;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Recording.Models;

/*    * ACS
        interface CallRecordingEventData {
            recordingId?: string;
            recordingState: CallRecordingState;
        }
*/
internal class CallRecordingEventData
{
    [JsonPropertyName("recordingId")]
    public string? RecordingId { get; set; }

    /// <summary>
    /// The property name differs from the JSON key, so this attribute is what binds
    /// "recordingState" to it.
    /// </summary>
    [JsonPropertyName("recordingState")]
    public CallRecordingState CallRecordingState { get; set; }
}
