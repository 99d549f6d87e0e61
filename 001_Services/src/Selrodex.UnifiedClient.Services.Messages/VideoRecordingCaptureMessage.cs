/*
 * Message about a video recording capture that names the knowledge collection and the recording;
 * every value is fixed at construction.
 */
namespace Selrodex.UnifiedClient.Services.Messages;

public class VideoRecordingCaptureMessage
{
    /// <summary>
    /// ServerCallId defaults to an empty string when a caller has none to pass.
    /// </summary>
    public VideoRecordingCaptureMessage(VideoRecordingCaptureMessageType type, string knowledgeCollectionId, string recordingId, string serverCallId = "")
    {
        Type = type;
        KnowledgeCollectionId = knowledgeCollectionId;
        RecordingId = recordingId;
        ServerCallId = serverCallId;
    }

    public VideoRecordingCaptureMessageType Type { get; }

    public string KnowledgeCollectionId { get; }

    public string RecordingId { get; }

    public string ServerCallId { get; }
}
