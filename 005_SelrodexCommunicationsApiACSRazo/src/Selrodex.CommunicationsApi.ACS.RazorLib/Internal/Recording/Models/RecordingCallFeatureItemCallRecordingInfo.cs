/*
 * Mutable pair of an optional recording id and an optional recording state.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Recording.Models;

public class RecordingCallFeatureItemCallRecordingInfo
{
    public string? RecordingId { get; set; }

    public CallRecordingState? CallRecordingState { get; set; }
}
