/*
 * Immutable flags for whether recording is enabled, active or started (ACS, Teams, general), plus
 * the recording request state.
 */
namespace Selrodex.UnifiedClient.Services.Models.Call
{
    public record CallRecordingInfo(bool IsEnabled, bool IsAcsRecordingActive, bool IsAcsRecordingStarted, bool IsRecordingStarted, bool IsTeamsRecordingActive, bool IsTeamsRecordingStarted, RecordingRequestState RecordingRequestState)
    {

    }
}
