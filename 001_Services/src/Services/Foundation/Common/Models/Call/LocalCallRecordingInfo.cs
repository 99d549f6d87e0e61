namespace Selrodex.UnifiedClient.Services.Models.Call;

public record LocalCallRecordingInfo(
    // True if this client is recording the current call locally.
    bool IsLocalRecordingActive,
    // Local participant audio only
    bool IsLocalAudio,
    // Remote audio participants audio only
    bool IsRemoteAudio,
    // Whether or not screen share is currently enabled.
    bool IsScreenShare,
    RecordingRequestState RecordingRequestState,
    string ActiveRecordingId);
