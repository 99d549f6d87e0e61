/*
 * Two-state flag marking whether a recording request is in progress.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public enum RecordingRequestState
{
    Idle,
    Busy
}
