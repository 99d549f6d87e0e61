namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public record CallAgentOptions(
    CaptionTranslationOptions? CaptionTranslationOptions = null,
    CustomClosedCaptionsOptions? CustomClosedCaptionsOptions = null,
    CallRecordingOptions? CallRecordingOptions = null,
    ParticipantControlOptions? ParticipantControlOptions = null);
