/*
 * Runs recording-blob storage requests one at a time, in the order they arrive, through a single
 * queue. Each public method checks its arguments and enqueues a request. If no drain is running,
 * it sets the in-progress flag and drains the queue. Each processed item then awaits the next one
 * until the queue is empty, which clears the flag. A start request registers a session keyed by
 * recording id. A store request forwards the blob URL only if that session exists when the request
 * is processed. An end request sends a capture message built from the session and removes the
 * session.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Utility.Notification;

namespace Selrodex.UnifiedClient.Services.MediaRecorder;

public class RecordingBlobManagementService : ServiceBase<RecordingBlobManagementNotificationCode>, IRecordingBlobManagementService
{
    #region Fields

    /// <summary>
    /// True while a drain is running. A caller that finds it set only enqueues and returns at once,
    /// leaving its item to the running drain.
    /// </summary>
    private bool _requestInProgress;
    private readonly IObjectUrlCacheService _objectUrlCacheService;
    private readonly IRecordingBlobObjectStoreService _recordingBlobObjectStoreService;
    private readonly ILogger _logger;
    /// <summary>
    /// FIFO queue, so stores for a recording are handled after its start and before its end when
    /// they arrive in that order.
    /// </summary>
    private readonly ConcurrentQueue<RecordingBlobRequestQueueItem> _recordingBlobRequests = new();
    /// <summary>
    /// Sessions keyed by recording id. A later start for the same id replaces the earlier entry.
    /// </summary>
    private readonly Dictionary<string, RecordingStorageSessionInfo> _activeRecordingStorageSessions = new();

    #endregion

    #region Construction

    public RecordingBlobManagementService(
        IBaseServices baseServices,
        IObjectUrlCacheService objectUrlCacheService,
        IRecordingBlobObjectStoreService recordingBlobObjectStoreService,
        ILogger<RecordingBlobManagementService> logger) : base(baseServices)
    {
        _objectUrlCacheService = objectUrlCacheService;
        _recordingBlobObjectStoreService = recordingBlobObjectStoreService;
        _logger = logger;
    }

    #endregion

    #region Public Methods

    public async Task StartRecordingBlobStorageAsync(string recordingId, string knowledgeCollectionId,
        string serverCallId = "")
    {
        // Null or blank arguments are ignored silently and no request is queued.
        if (!string.IsNullOrWhiteSpace(recordingId) && !string.IsNullOrWhiteSpace(knowledgeCollectionId))
        {
            _recordingBlobRequests.Enqueue(new StartRecordingBlobStorageRequestQueueItem(recordingId,
                knowledgeCollectionId, serverCallId));

            if (!_requestInProgress)
            {
                _requestInProgress = true;
                // This await completes only after every queued item has been processed, including
                // items other callers add during the drain.
                await ProcessNextRecordingBlobRequestAsync();
            }
        }
    }

    public async Task StoreRecordingBlobAsync(string recordingId, string recordingBlobUrl)
    {
        if (!string.IsNullOrWhiteSpace(recordingId) && !string.IsNullOrWhiteSpace(recordingBlobUrl))
        {
            _recordingBlobRequests.Enqueue(new StoreRecordingBlobRequestQueueItem(recordingId, recordingBlobUrl));

            if (!_requestInProgress)
            {
                _requestInProgress = true;
                await ProcessNextRecordingBlobRequestAsync();
            }
        }
    }

    public async Task EndRecordingBlobStorageAsync(string recordingId)
    {
        if (!string.IsNullOrWhiteSpace(recordingId))
        {
            _recordingBlobRequests.Enqueue(new EndRecordingBlobStorageRequestQueueItem(recordingId));

            if (!_requestInProgress)
            {
                _requestInProgress = true;
                await ProcessNextRecordingBlobRequestAsync();
            }
        }
    }
    #endregion

    #region Non-Public Methods

    private async Task ProcessNextRecordingBlobRequestAsync()
    {
        // An empty queue ends the drain by clearing the flag, so the next public call starts a new
        // one.
        if (_recordingBlobRequests.TryDequeue(out var next) && next != null)
        {
            await ProcessRecordingBlobRequestAsync(next);
        }
        else
        {
            _requestInProgress = false;
        }
    }

    private async Task ProcessRecordingBlobRequestAsync(RecordingBlobRequestQueueItem recordingBlobRequestQueueItem)
    {
        switch (recordingBlobRequestQueueItem)
        {
            case StartRecordingBlobStorageRequestQueueItem start:
                var sessionInfo = new RecordingStorageSessionInfo(start.RecordingId, start.KnowledgeCollectionId, start.ServerCallId);
                // The indexer overwrites rather than throws on a duplicate id.
                _activeRecordingStorageSessions[sessionInfo.RecordingId] = sessionInfo;
                break;

            case StoreRecordingBlobRequestQueueItem store:
                // Store failures are logged and swallowed so the remaining queued requests still
                // run.
                try
                {
                    await AddRecordingBlobToObjectStoreAsync(store.RecordingId, store.RecordingBlobUrl);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to add recording blob to object store for recording {RecordingId}", store.RecordingId);
                }
                break;

            case EndRecordingBlobStorageRequestQueueItem end:
                // An end for an id with no session sends no message and does nothing.
                if (_activeRecordingStorageSessions.TryGetValue(end.RecordingId, out var endSessionInfo))
                {
                    MessengerService.Send(new VideoRecordingCaptureMessage(VideoRecordingCaptureMessageType.VideoRecordingCaptured,
                        endSessionInfo.KnowledgeCollectionId, endSessionInfo.RecordingId, endSessionInfo.ServerCallId));
                    _ = _activeRecordingStorageSessions.Remove(end.RecordingId);
                }
                break;
        }

        // Recursing here chains the items: each one awaits the rest of the queue.
        await ProcessNextRecordingBlobRequestAsync();
    }
    
    private async Task AddRecordingBlobToObjectStoreAsync(string recordingId, string recordingBlobUrl)
    {
        // Blobs for recordings without an active session, such as those arriving after the end
        // request, are dropped without logging.
        if (_activeRecordingStorageSessions.ContainsKey(recordingId))
        {
            await _recordingBlobObjectStoreService.AddRecordingBlobToObjectStoreAsync(recordingId, recordingBlobUrl);            
        }
    }

    #endregion

    /// <summary>
    /// ServerCallId defaults to empty, matching the default parameter of
    /// StartRecordingBlobStorageAsync.
    /// </summary>
    private readonly record struct RecordingStorageSessionInfo(string RecordingId, string KnowledgeCollectionId, string ServerCallId = "");
}
