/*
 * Recording commands, serialized by the attached converter as their member names rather than as
 * numbers.
 */
using System.Text.Json.Serialization;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Recording.Models;

[JsonConverter(typeof(JsonStringEnumConverter<RecordingOperation>))]
internal enum RecordingOperation
{
    Stop,
    Pause,
    Resume,
}
