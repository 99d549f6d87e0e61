/*
 * Extends the closed captions contract with custom caption injection and with blocking or
 * unblocking participants by id.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Captions;

internal interface IClosedCaptionsInternal : IClosedCaptions
{
    Task InjectCustomCaption(CustomCaptionInfo customCaptionInfo);
    void BlockParticipantId(string participantId);
    void UnblockParticipantId(string participantId);
}
