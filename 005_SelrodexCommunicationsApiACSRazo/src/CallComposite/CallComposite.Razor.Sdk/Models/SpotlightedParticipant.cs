/*
 * Reference-type record pairing an id with an integer order; equality compares both values.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    public record SpotlightedParticipant(string Id, int Order);
}
