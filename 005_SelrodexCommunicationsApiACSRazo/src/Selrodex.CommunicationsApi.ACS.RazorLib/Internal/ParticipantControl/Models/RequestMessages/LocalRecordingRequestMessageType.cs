/*
 * Start or stop value for local recording request messages.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.RequestMessages;

internal enum LocalRecordingRequestMessageType
{
    Start,
    Stop,
}
