/*
 * Read-only view of another call participant: identity, kind, connection state, mute and speaking
 * flags, and video streams keyed by string. Each changing value has a matching event. The local
 * side can also mute the participant or start and stop a spotlight on them.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public interface IRemoteParticipant
{
    string? DisplayName { get; }

    string? Id { get; }

    bool IsMuted { get; }

    bool IsSpeaking { get; }

    CommunicationIdentifierKind Kind { get; }

    RemoteParticipantState State { get; }

    IReadOnlyDictionary<string, IRemoteVideoStream> VideoStreams { get; }

    event EventHandler<DisplayNameChangedEventArgs> DisplayNameChanged;
    event EventHandler<RemoteParticipantMutedChangedEventArgs> MutedChanged;
    event EventHandler<RemoteParticipantSpeakingChangedEventArgs> SpeakingChanged;
    event EventHandler<RemoteParticipantStateChangedEventArgs> StateChanged;
    event EventHandler<VideoStreamsUpdatedEventArgs> VideoStreamsUpdated;

    Task MuteAsync();

    Task StartSpotlightAsync();
    Task StopSpotlightAsync();
}
