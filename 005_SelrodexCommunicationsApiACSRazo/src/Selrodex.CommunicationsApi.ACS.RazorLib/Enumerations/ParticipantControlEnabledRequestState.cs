/*
 * Whether a control request is idle, pending enable or pending disable.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public enum ParticipantControlEnabledRequestState
{
    Idle,
    EnableRequested,
    DisableRequested
}
