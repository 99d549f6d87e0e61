/*
 * Names the participant a local recording request refers to.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models
{
    public readonly record struct LocalRecordingRequestParameters(string ParticipantId);
}
