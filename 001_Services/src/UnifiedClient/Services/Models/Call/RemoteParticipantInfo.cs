/*
 * Records describing a remote call participant's identity, mute, speaking and connection state,
 * plus one entry per video stream.
 */
namespace Selrodex.UnifiedClient.Services.Models.Call;

public record RemoteVideoStreamInfo(int Id, bool IsAvailable, bool IsRendering, IVideoStream VideoStream);

public record RemoteParticipantInfo(string UserId, string Name, bool IsMuted, bool IsSpeaking, RemoteParticipantState State, CommunicationIdentifierKind Kind, List<RemoteVideoStreamInfo> RemoteVideoStreamInfos);
