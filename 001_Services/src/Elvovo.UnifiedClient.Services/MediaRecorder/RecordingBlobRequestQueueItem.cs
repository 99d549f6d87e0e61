/*
 * Request objects queued by RecordingBlobManagementService. A base class holds a request-type tag,
 * and three subclasses carry the parameters for start, store and end. The service dispatches on
 * the runtime subclass, not on the tag.
 */
namespace Selrodex.UnifiedClient.Services.MediaRecorder;

internal class RecordingBlobRequestQueueItem
{
    /// <summary>
    /// Fixed by each subclass constructor. The service's switch matches on the subclass type rather
    /// than reading this value.
    /// </summary>
    public RecordingBlobRequestType RequestType { get; }

    public RecordingBlobRequestQueueItem(RecordingBlobRequestType requestType)
    {
        RequestType = requestType;
    }
}

internal class StoreRecordingBlobRequestQueueItem : RecordingBlobRequestQueueItem
{
    public string RecordingId { get; }
    public string RecordingBlobUrl { get; }

    public StoreRecordingBlobRequestQueueItem(string recordingId, string recordingBlobUrl) :
        base(RecordingBlobRequestType.StoreRecordingBlob)
    {
        RecordingId = recordingId;
        RecordingBlobUrl = recordingBlobUrl;
    }
}

internal class StartRecordingBlobStorageRequestQueueItem : RecordingBlobRequestQueueItem
{
    public string RecordingId { get; }
    public string KnowledgeCollectionId { get; }
    public string ServerCallId { get; }

    /// <summary>
    /// serverCallId may be an empty string, which is what StartRecordingBlobStorageAsync passes
    /// when no call id is given.
    /// </summary>
    public StartRecordingBlobStorageRequestQueueItem(string recordingId, string knowledgeCollectionId, string serverCallId) : 
        base(RecordingBlobRequestType.StartRecordingBlobStorage)
    {
        RecordingId = recordingId;
        KnowledgeCollectionId = knowledgeCollectionId;
        ServerCallId = serverCallId;
    }
}

internal class EndRecordingBlobStorageRequestQueueItem : RecordingBlobRequestQueueItem
{
    public string RecordingId { get; }

    public EndRecordingBlobStorageRequestQueueItem(string recordingId) : base(RecordingBlobRequestType.EndRecordingBlobStorage)
    {
        RecordingId = recordingId;
    }
}
