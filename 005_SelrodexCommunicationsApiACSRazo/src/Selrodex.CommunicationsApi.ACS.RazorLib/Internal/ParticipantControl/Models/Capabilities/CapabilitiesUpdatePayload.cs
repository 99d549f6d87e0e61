/*
 * Pairs a payload id with a list of integer target ids for sending.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.Capabilities;
internal class CapabilitiesUpdatePayload
{
    #region pass to javascript ACS's SendMessage()
    public string PayLoadId { get; }

    public List<int> TargetParticipantIdStringList { get; }
    #endregion

    public CapabilitiesUpdatePayload(
        string payLoadId,
        List<int> targetParticipantIdStringList)
    {
        PayLoadId = payLoadId;
        TargetParticipantIdStringList = targetParticipantIdStringList;
    }

    /// <summary>
    /// The copy gets the same id and shares the same list instance, so changing the list through
    /// one object changes it for the other as well.
    /// </summary>
    public CapabilitiesUpdatePayload MakeCopy()
    {
        return new CapabilitiesUpdatePayload(this.PayLoadId, this.TargetParticipantIdStringList);
    }
}
