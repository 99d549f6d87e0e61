/*
 * Holds one request to record locally: who asked, which kind, and which of three sources to
 * capture, each off unless set.
 */
namespace Selrodex.UnifiedClient.Services.Models.Call;

public readonly record struct LocalRecordingRequest(string RequesterId, LocalRecordingRequestType RequestType, bool LocalAudio = false, bool RemoteAudio = false, bool ScreenShare = false);
