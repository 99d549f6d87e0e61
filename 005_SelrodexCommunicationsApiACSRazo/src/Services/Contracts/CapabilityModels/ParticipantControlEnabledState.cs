/*
 * Per-participant snapshot of a control request's state, enablement and support.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public readonly record struct ParticipantControlEnabledState(string ParticipantId, ParticipantControlEnabledRequestState RequestState, bool IsEnabled, bool IsSupported);
