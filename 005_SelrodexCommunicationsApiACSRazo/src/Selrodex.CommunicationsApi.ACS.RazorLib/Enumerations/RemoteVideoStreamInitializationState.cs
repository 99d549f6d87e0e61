/*
 * Initialization lifecycle of a remote video stream, including both transitional states.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public enum RemoteVideoStreamInitializationState
{
    Uninitialized,
    Initializing,
    Initialized,
    Deinitializing
}
