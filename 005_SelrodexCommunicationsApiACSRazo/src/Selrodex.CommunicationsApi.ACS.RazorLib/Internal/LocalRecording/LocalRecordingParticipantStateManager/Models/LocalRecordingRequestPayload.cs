/*
 * Pairs a payload id with a list of target participant ids for local recording requests.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.LocalRecording.LocalRecordingParticipantStateManager.Models;

internal class LocalRecordingRequestPayload
{
    #region pass to javascript ACS's SendMessage()
    public string PayLoadId { get; }

    public List<string> TargetParticipantIdStringList { get; }
    #endregion

    public LocalRecordingRequestPayload(
        string payLoadId,
        List<string> targetParticipantIdStringList)
    {
        PayLoadId = payLoadId;
        TargetParticipantIdStringList = targetParticipantIdStringList;
    }

    /// <summary>
    /// Builds a new payload with the same id and the same list instance, so adding or removing
    /// targets through either object affects both.
    /// </summary>
    public LocalRecordingRequestPayload MakeCopy()
    {
        return new LocalRecordingRequestPayload(this.PayLoadId, this.TargetParticipantIdStringList);
    }
}
