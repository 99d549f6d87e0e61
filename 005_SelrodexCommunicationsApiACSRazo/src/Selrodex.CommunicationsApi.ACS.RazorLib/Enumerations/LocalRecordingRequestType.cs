/*
 * Distinguishes a request to start local recording from one to stop it.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public enum LocalRecordingRequestType
{
    Start,
    Stop,
}
