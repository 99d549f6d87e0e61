/*
 * Contract for a video stream received from a remote participant. It knows its owning participant
 * and its availability. It must be asked to initialize, and its state changes arrive through
 * InitializationStateChanged.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public interface IRemoteVideoStream : IVideoStream
{
    string FullId { get; }

    /// <summary>
    /// Extracted from <see cref="FullId"/>
    /// </summary>
    int Id { get; }

    RemoteVideoStreamInitializationState InitializationState { get; }
    
    bool IsAvailable { get; }

    IRemoteParticipant RemoteParticipant { get; }

    event EventHandler<RemoteVideoStreamInitializationStateChangedEventArgs> InitializationStateChanged;
    
    event EventHandler<RemoteVideoStreamIsAvailableChangedEventArgs> IsAvailableChanged;

    Task RequestInitializationAsync();
}
