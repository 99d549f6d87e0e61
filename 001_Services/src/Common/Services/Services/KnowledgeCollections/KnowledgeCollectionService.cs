/*
 * Keeps an observable in-memory cache of knowledge collections and their items in step with a
 * knowledge-collection web provider, a content management service and the call service. Public
 * methods load, filter, page, share, close and delete collections. Messenger handlers registered
 * in the constructor turn call state changes, captures, uploads, renames and deletions into items
 * added to, updated in or removed from both the server and the cache. Uploads run in two stages:
 * an upload session is created here, the content management service uploads the content, and its
 * ItemUploaded message then drives AddItemToCollection. During a call, local changes to the call's
 * collection write its last-updated time into a shared map container, a polling loop started on
 * incoming calls finds the call's collection, and a ten-minute cached probe answers
 * upload-permission checks.
 */
using System.Net.Http.Json;
using System.Threading;

using CommunityToolkit.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services.Call;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.AI.ComputerVision;
using Selrodex.UnifiedClient.Services.Models.Graph;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Services.Services.Call;
using Selrodex.UnifiedClient.Services.Services.Graph;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Helpers;
using Selrodex.UnifiedClient.Utility.Models;
using Selrodex.UnifiedClient.Utility.Notification;

namespace Selrodex.UnifiedClient.Services;

public partial class KnowledgeCollectionService : ServiceBase<KnowledgeCollectionNotificationCode>, IKnowledgeCollectionService
{
    private readonly IKnowledgeCollectionWebProvider knowledgeCollectionWebProvider;
    private readonly IAuthService authService;
    private readonly IImageService imageService;
    private readonly IContentManagementService contentManagementService;
    private readonly ICallService callService;
    private readonly IImageCacheService imageCacheService;
    private readonly IRemoteCaptureService remoteCaptureService;
    private readonly IObjectUrlCacheService objectUrlCacheService;
    private readonly IGraphDriveWebProvider graphDriveWebProvider;
    private readonly IBrowserDownloadService browserDownloadService;
    private readonly ISettingsProvider settingsProvider;
    private readonly IAppConfigurationService appConfigurationService;
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ILogger logger;

    /// <summary>
    /// Token source of the running incoming-call poll, or null when no poll is running.
    /// StartPollingForIncomingCallCollection replaces it and StopPollingForIncomingCallCollection
    /// cancels and clears it, so at most one poll holds an uncancelled token at a time.
    /// </summary>
    private CancellationTokenSource? incomingCallTokenSource;
    /// <summary>
    /// Period of the PeriodicTimer in PollForIncomingCallCollectionAsync. The first lookup runs at
    /// once and later lookups follow every 5,000 ms, that is every five seconds.
    /// </summary>
    private const int IncomingCallPollingTimeoutMs = 5_000;

    /// <summary>
    /// Shared cancellation source for thumbnail requests made by RequestThumbnail.
    /// cancellationToken caches its Token, and HandleAcsTokenMessage swaps both fields together.
    /// </summary>
    private CancellationTokenSource cancellationTokenSource;
    private CancellationToken cancellationToken;
    private bool disposed;

    /// <summary>
    /// Filter from the last GetFilteredCollectionsAsync call. GetNewCollections clones it to ask
    /// for newer collections with the same search and authorship options. It is null until the
    /// first filtered query, and GetNewCollections covers that case with a null-conditional clone.
    /// </summary>
    private KnowledgeCollectionQueryFilter _queryFilter;
    /// <summary>
    /// Continuation token for the next page of results. It is null when the server reported no more
    /// results or the last query failed, and GetFilteredCollectionsAsync and GetNextPage return
    /// whether it is non-null.
    /// </summary>
    private string? nextPage;
    /// <summary>
    /// Shared map container of the current call, set on a Connect container message and cleared on
    /// Disconnect. While it is set, changes to the active call's collection write their
    /// last-updated time into it, and its collection-updated callback triggers a refetch.
    /// </summary>
    private ICallSharedMapContainer? _callSharedMapContainer;
    /// <summary>
    /// Server call id of the connected call whose collection is active; it is emptied on
    /// disconnect. RequestThumbnail compares item ServerCallIds against it to bypass the thumbnail
    /// cache for captures from the current call.
    /// </summary>
    private string? _activeCallServerCallId;

    /// <summary>
    /// Cached result of the expensive network write-access check performed by
    /// <see cref="CanUploadToCollectionAsync"/>. The probe is valid for a single KC drive
    /// (pinned in the cache key) and within a fixed wall-clock window. Invalidated explicitly
    /// when the server app configuration changes.
    /// </summary>
    private CachedUploadPermission? _cachedUploadPermission;

    /// <summary>
    /// Holds the drive id, probe outcome and UTC expiry of the last upload probe as one immutable
    /// record. CanUploadToCollectionAsync copies the field to a local before reading it, so all
    /// three values come from the same instance.
    /// </summary>
    private sealed record CachedUploadPermission(string DriveId, bool CanUpload, DateTime ExpiryTimeUtc);

    /// <summary>
    /// Ids of cached collections authored by the signed-in user, compared case-insensitively.
    /// AddOrUpdateCollections only adds to it, and GetAuthoredCollectionsAsync uses its count to
    /// decide whether another server query is needed.
    /// </summary>
    private readonly UniqueObservableCollection<string> authoredCollectionIds = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Ids of cached collections that someone else authored and that are shared with the user. It
    /// is filled the same way and used by GetSharedWithCollectionsAsync.
    /// </summary>
    private readonly UniqueObservableCollection<string> sharedCollectionIds = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Collection id of the connected call, set in HandleConnectedCallAsync and cleared on
    /// disconnect; an empty string means there is no call collection. The generated
    /// ActiveCallCollectionId property raises change notifications.
    /// </summary>
    [ObservableProperty]
    private string activeCallCollectionId = string.Empty;

    /// <summary>
    /// Every collection this service has fetched or created, held in one observable collection
    /// built with KCComparer and KCConflictResolver. Many mutations change nested items in place,
    /// so the code raises OnPropertyChanged for KnowledgeCollections by hand after them.
    /// </summary>
    [ObservableProperty]
    private UniqueObservableCollection<KnowledgeCollection> knowledgeCollections = new(new KCComparer(), new KCConflictResolver());

    /// <summary>
    /// Ids of collections returned by the current filter and its later pages.
    /// GetFilteredCollectionsAsync clears it first, so it holds only results of the latest filter;
    /// the collections themselves stay in KnowledgeCollections.
    /// </summary>
    [ObservableProperty]
    private UniqueObservableCollection<string> filteredCollectionIds = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Set while GenerateCollectionReportAsync runs, and that method returns early when it finds
    /// the flag set. Its finally block clears it, and so do ReportFinished and ReportError
    /// messages.
    /// </summary>
    [ObservableProperty]
    private bool reportInProgress;

    /// <summary>
    /// Raised from HandleImageMessage after a cached item's thumbnail state, thumbnail URL and
    /// read/write flags are updated.
    /// </summary>
    public event EventHandler<ISharePointKnowledgeItem>? KnowledgeItemThumbnailUpdated;

    /// <summary>
    /// Raised from HandleContentManagementMessage after a cached item's file size and read/write
    /// flags are updated from a file-info result.
    /// </summary>
    public event EventHandler<ISharePointKnowledgeItem>? KnowledgeItemFileInfoUpdated;

    public KnowledgeCollectionService(IKnowledgeCollectionWebProvider knowledgeCollectionWebProvider,
                                      IAuthService authService,
                                      IImageService imageService,
                                      IContentManagementService contentManagementService,
                                      ICallService callService,
                                      IImageCacheService imageCacheService,
                                      IRemoteCaptureService remoteCaptureService,
                                      IObjectUrlCacheService objectUrlCacheService,
                                      IGraphDriveWebProvider graphDriveWebProvider,
                                      IBrowserDownloadService browserDownloadService,
                                      ISettingsProvider settingsProvider,
                                      IAppConfigurationService appConfigurationService,
                                      IHttpClientFactory httpClientFactory,
                                      ILogger<KnowledgeCollectionService> logger,
                                      IBaseServices baseServices) : base(baseServices)
    {
        this.knowledgeCollectionWebProvider = knowledgeCollectionWebProvider;
        this.authService = authService;
        this.imageService = imageService;
        this.contentManagementService = contentManagementService;
        this.callService = callService;
        this.settingsProvider = settingsProvider;
        this.imageCacheService = imageCacheService;
        this.remoteCaptureService = remoteCaptureService;
        this.objectUrlCacheService = objectUrlCacheService;
        this.graphDriveWebProvider = graphDriveWebProvider;
        this.browserDownloadService = browserDownloadService;
        this.appConfigurationService = appConfigurationService;
        this.httpClientFactory = httpClientFactory;
        this.logger = logger;

        // Shared token source passed to thumbnail requests. HandleAcsTokenMessage cancels it when
        // the token is revoked and replaces it when a token becomes available again, so these
        // fields can refer to a new source during the service's lifetime.
        cancellationTokenSource = new();
        cancellationToken = cancellationTokenSource.Token;
        // Subscribes the message handlers of this class to MessengerService. Upload results, call
        // state changes and configuration changes reach the cache through these handlers.
        RegisterEvents();

        // Watches IsIncomingActive so the incoming-call poll starts and stops with the incoming
        // call. The callback takes no argument and reads the property's current value.
        callService.RegisterPropertyChangedCallback(nameof(ICallService.IsIncomingActive), HandleIsIncomingActiveChanged);
    }

    /// <summary>
    /// True once HandleAcsTokenMessage has cancelled the current source. The field is read on each
    /// access, so after a replacement this reflects the new source.
    /// </summary>
    private bool CancellationRequested => cancellationTokenSource.IsCancellationRequested;

    protected virtual void Dispose(bool disposing)
    {
        if (!disposed)
        {
            if (disposing)
            {
                return;
            }

            cancellationTokenSource.Dispose();
            incomingCallTokenSource?.Dispose();

            disposed = true;
        }
    }

    ~KnowledgeCollectionService()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void RegisterEvents()
    {
        MessengerService.Register<CallMessage>(this, HandleCallMessage);
        MessengerService.Register<ImageCaptureMessage>(this, HandleImageCaptureMessage);
        MessengerService.Register<CVImageMessage>(this, HandleCVImageMessage);
        MessengerService.Register<FileUploadMessage>(this, HandleFileUploadMessage);
        MessengerService.Register<ImageMessage>(this, HandleImageMessage);
        MessengerService.Register<AcsTokenMessage>(this, HandleAcsTokenMessage);
        MessengerService.Register<ContentManagementMessage>(this, HandleContentManagementMessage);
        MessengerService.Register<ReportGenerationMessage>(this, HandleReportGenerationMessage);
        MessengerService.Register<RemoteCaptureMessage>(this, HandleRemoteCaptureMessage);
        MessengerService.Register<VideoRecordingCaptureMessage>(this, HandleVideoRecordingCaptureMessage);
        MessengerService.Register<CallContainerMessage>(this, HandleCallContainerMessage);
        MessengerService.Register<AppConfigurationMessage>(this, HandleAppConfigurationMessage);
    }

    /// <summary>
    /// Configured, Update and Reset messages clear the probe. Other message types leave it in place
    /// until its ten-minute expiry.
    /// </summary>
    private void HandleAppConfigurationMessage(object? sender, AppConfigurationMessage message)
    {
        // The effective upload-permission settings may have changed; drop any cached probe
        // result so the next CanUploadToCollectionAsync call re-evaluates eligibility.
        if (message.Type == AppConfigurationMessageType.Configured ||
            message.Type == AppConfigurationMessageType.Update ||
            message.Type == AppConfigurationMessageType.Reset)
        {
            _cachedUploadPermission = null;
        }
    }

    /// <summary>
    /// Returns the call service's server call id. Callers in this class treat null or empty as not
    /// yet available and skip the work that needs it.
    /// </summary>
    private async Task<string?> GetServerCallIdAsync()
    {
        return await callService.GetServerCallIdAsync();
    }

    /// <summary>
    /// async void because it is a messenger callback, so exceptions from the awaited state handlers
    /// cannot be caught by the sender. Only StateChanged messages for Connecting, Connected and
    /// Disconnected do anything.
    /// </summary>
    private async void HandleCallMessage(object? o, CallMessage callMessage)
    {
        // Read once, before the state branches, from the active call's info. It is null when the
        // call carries no KnowledgeCollectionContext; each handler then skips its collection work,
        // although the disconnect handler still clears the call state.
        KnowledgeCollectionContext? context = callService.ActiveCallInfo.Context as KnowledgeCollectionContext;

        if (callMessage.Type == CallMessageType.StateChanged)
        {
            if (callMessage.State == Models.Call.CallState.Connecting)
            {
                await HandleConnectingCallAsync(context);
            }
            else if (callMessage.State == Models.Call.CallState.Connected)
            {
                await HandleConnectedCallAsync(context);
            }
            else if (callMessage.State == Models.Call.CallState.Disconnected)
            {
                await HandleDisconnectedCallAsync(context);
            }
        }
    }

    private async Task HandleConnectingCallAsync(KnowledgeCollectionContext? context)
    {
        // Runs only for outgoing calls.
        if (!callService.ActiveCallInfo.IsIncoming)
        {
            // No need to check for incoming (accepting) call connections because they are doing so directly.
            // Need to maintain the mapping between outgoing call Id and collection Id to be backwards compatible.
            if (!string.IsNullOrEmpty(context?.CollectionId))
            {
                // Stores call id to collection id on the server. The incoming-call poll looks
                // collections up by call id through GetCollectionForPendingCall.
                await knowledgeCollectionWebProvider.SetCollectionForPendingCall(callService.ActiveCallInfo.CallId, context.CollectionId);
            }
        }
    }

    /// <summary>
    /// Once the call is connected, makes the context's collection the active one and adds the call
    /// to it as a CallKnowledgeItem keyed by the server call id. If no server call id is available
    /// yet, the add is reported as a failed AddToCollection with GenericError.
    /// </summary>
    private async Task HandleConnectedCallAsync(KnowledgeCollectionContext? context)
    {
        if (!string.IsNullOrEmpty(context?.CollectionId))
        {
            // Set before the server call id is awaited. HandleCallContainerMessage and
            // AddOrUpdateCollections read this value to decide whether to sync with the shared map
            // container.
            ActiveCallCollectionId = context.CollectionId;
            _activeCallServerCallId = await GetServerCallIdAsync();

            if (!string.IsNullOrEmpty(_activeCallServerCallId))
            {
                CallKnowledgeItem callItem = new()
                {
                    AuthorId = authService.User?.UserId ?? string.Empty,
                    Author = authService.User?.Name ?? Strings.Unknown,
                    ServerCallId = _activeCallServerCallId,
                    GroupCallId = callService.ActiveCallInfo.MeetingId,
                    GroupCallTopic = callService.ActiveCallInfo.Topic
                };

                // AddItemToCollection posts only if the collection is cached and open, and the
                // item's Id is non-empty and not already present. Otherwise it returns null
                // without any notification.
                await AddItemToCollection(context.CollectionId, callItem);
            }
            else
            {
                KCItemResult itemResult = new()
                {
                    CollectionId = context.CollectionId,
                    ItemType = KnowledgeItemType.Call,
                    Result = KCItemResultCode.GenericError
                };
                NotificationHelper.RaiseError(KnowledgeCollectionNotificationCode.AddToCollectionFailed, itemResult);
            }
        }
    }

    private async Task HandleDisconnectedCallAsync(KnowledgeCollectionContext? context)
    {
        // The active call state is cleared first, so RequestThumbnail and the container sync stop
        // treating items as belonging to a live call.
        ActiveCallCollectionId = string.Empty;
        _activeCallServerCallId = string.Empty;
        // Also ends a poll for an incoming call that never connected.
        StopPollingForIncomingCallCollection();

        if (!string.IsNullOrEmpty(context?.CollectionId))
        {
            // Looks only in the local cache, so a collection never fetched on this client is not
            // closed here.
            KnowledgeCollection? closedCollection = KnowledgeCollections.FirstOrDefault(c => c.Id.Equals(context.CollectionId));
            if (closedCollection != null)
            {
                // CloseCollection receives the collection's current SharedWith list, so
                // ShareCollectionAsync finds no differences and changes no sharing before the
                // collection is marked Closed.
                if (closedCollection.Integration != null)
                {
                    // A collection with an integration was created specifically for this call; close it now that the call has ended.
                    await CloseCollection(closedCollection.Id, closedCollection.SharedWith);
                }

                // The change is raised for a cached call collection whether or not it was closed,
                // so views refresh after the call ends.
                if (!string.IsNullOrEmpty(context?.CollectionId))
                {
                    OnPropertyChanged(nameof(KnowledgeCollections));
                }
            }
        }
    }

    /// <summary>
    /// Called by the call service when IsIncomingActive changes. A signed-in non-guest user gets a
    /// new poll for each incoming call. When the incoming state ends with no active call, the poll
    /// stops; if a call became active, the poll keeps running so it can make its connected-call
    /// lookup.
    /// </summary>
    private void HandleIsIncomingActiveChanged()
    {
        if (callService.IsIncomingActive)
        {
            // The UserId null check also ensures User is non-null for the IsGuest read that
            // follows.
            if (authService?.User?.UserId != null && !authService.User.IsGuest)
            {
                // Only start polling for a pending knowledge collection once for each incoming call, don't
                // rely on the IncomingCall webhook and associated message for knowledge collections to avoid
                // messing up VDI notifications/incoming call handling.
                StartPollingForIncomingCallCollection();
            }
        }
        else if (!callService.IsCallActive)
        {
            StopPollingForIncomingCallCollection();
        }
    }

    private void StartPollingForIncomingCallCollection()
    {
        // Stops any earlier poll before starting another, so repeated incoming notifications do
        // not stack loops.
        StopPollingForIncomingCallCollection();

        incomingCallTokenSource = new CancellationTokenSource();
        // The task is discarded. The loop reports a result only through SetContextForIncomingCall.
        _ = PollForIncomingCallCollectionAsync(incomingCallTokenSource.Token);
    }

    private void StopPollingForIncomingCallCollection()
    {
        if (incomingCallTokenSource != null)
        {
            // Cancelling stops the loop at its next condition check or timer wait. A web provider
            // request already in flight completes its iteration first, because the token is not
            // passed to those calls.
            incomingCallTokenSource.Cancel();
            incomingCallTokenSource = null;
        }
    }

    /// <summary>
    /// Looks for the collection linked to a call until one is found and applied, the token is
    /// cancelled, or the connected-call passes end. Each pass reads the call service's state again,
    /// so one loop covers both the ringing phase and the switch to a connected call.
    /// </summary>
    private async Task PollForIncomingCallCollectionAsync(CancellationToken cancellationToken)
    {
        using PeriodicTimer timer = new(TimeSpan.FromMilliseconds(IncomingCallPollingTimeoutMs));
        // Marks that one connected-call pass has run. For example, a call rings at 0 s and pass 1
        // queries the pending call. If the call is accepted before 5 s, pass 2 at 5 s is a
        // connected pass that queries by server call id and handles its result, and pass 3 at 10 s
        // breaks.
        bool isFinalPollAfterCallConnected = false;

        // A do-while loop, so the first lookup happens immediately instead of after the first
        // 5,000 ms tick.
        do
        {
            KnowledgeCollection? collectionForCall = null;

            if (callService.IsIncomingActive)
            {
                // While the call is ringing only the pending call id is known, so the lookup goes
                // through the server's pending-call mapping.
                collectionForCall = await knowledgeCollectionWebProvider.GetCollectionForPendingCall(callService.IncomingCallInfo.CallId);
            }
            else if (callService.IsCallActive && callService.CallState == Models.Call.CallState.Connected)
            {
                // After the call connects it is identified by its server call id.
                // GetKnowledgeCollectionForItem checks the cache for a Call item with that
                // reference id before asking the server.
                string? serverCallId = await GetServerCallIdAsync();

                if (!string.IsNullOrEmpty(serverCallId))
                {
                    collectionForCall = await GetKnowledgeCollectionForItem(KnowledgeItemType.Call, serverCallId);
                }

                // On the first connected pass the flag is false, so the result is handled below.
                // On any later connected pass the loop exits here, before the result handling.
                if (isFinalPollAfterCallConnected)
                {
                    break;
                }

                // If the a session is already connected, ensure one final poll for the pending knowledge collection,
                // this is necessary in case of accepting an incoming call, since the mobile device will notice the
                // callService.IsIncomingActive is true then immediately false when the raw call object becomes
                // connected, prior to this polling executing.
                isFinalPollAfterCallConnected = true;
            }

            if (collectionForCall != null)
            {
                // Ensure we always have access to call captures, whether the call was started by us or not
                collectionForCall = await GiveSelfAccessToKnowledgeCollection(collectionForCall);
            }

            if (collectionForCall != null && (callService.IsIncomingActive || callService.IsCallActive))
            {
                // Execute after giving the user access in case an HTTP call throws an exception (desktop VDI will also find
                // the bool false if it needs to try again when receiving an incoming call signalr message later)
                callService.SetContextForIncomingCall(new KnowledgeCollectionContext(collectionForCall.Id));
                // Returning ends the poll once the context is set. The token source stays in
                // incomingCallTokenSource until the next Stop.
                return;
            }
            else
            {
                // A collection found when neither an incoming nor an active call remains is
                // dropped, and polling continues until cancellation.
                collectionForCall = null;
            }
        }
        while (!cancellationToken.IsCancellationRequested && await timer.WaitForNextTickAsync(cancellationToken));
    }

    /// <summary>
    /// Uploads a captured image when it belongs to a collection or to a remote capture. Other
    /// capture message types are ignored.
    /// </summary>
    private async void HandleImageCaptureMessage(object? o, ImageCaptureMessage imageCaptureMessage)
    {
        if (!string.IsNullOrWhiteSpace(imageCaptureMessage.KnowledgeCollectionId) ||
            !string.IsNullOrWhiteSpace(imageCaptureMessage.RemoteCaptureUuid))
        {
            // The pattern 'is A or B' binds before &&, so this reads as (type is ImageCaptured or
            // ImageCapturedForMessageText) and a non-null image reference.
            if (imageCaptureMessage.Type is ImageCaptureMessageType.ImageCaptured or ImageCaptureMessageType.ImageCapturedForMessageText && imageCaptureMessage.JSImageReference != null)
            {
                // A null collection id becomes an empty string. When a server call id is present,
                // the upload uses the call's session, so a remote capture without a collection id
                // still gets a session.
                await UploadImageForCollection(
                    imageCaptureMessage.KnowledgeCollectionId ?? string.Empty,
                    imageCaptureMessage.JSImageReference.Id,
                    imageCaptureMessage.ServerCallId,
                    imageCaptureMessage.JSImageReference.BlobUrl,
                    location: imageCaptureMessage.Location,
                    remoteCaptureUuid: imageCaptureMessage.RemoteCaptureUuid,
                    sourceImageId: imageCaptureMessage.SourceImageId);
            }
        }
    }

    /// <summary>
    /// Uploads a completed computer-vision image together with its analysis. The empty server call
    /// id makes UploadImageForCollection create a collection upload session rather than a call
    /// session.
    /// </summary>
    private async void HandleCVImageMessage(object? sender, CVImageMessage cvImageMessage)
    {
        if (!string.IsNullOrEmpty(cvImageMessage.KnowledgeCollectionId) && cvImageMessage.Type == CVImageMessageType.Completed)
        {
            await UploadImageForCollection(
                cvImageMessage.KnowledgeCollectionId,
                cvImageMessage.JSImageReference.Id,
                string.Empty, // ServerCallId
                cvImageMessage.JSImageReference.BlobUrl,
                cvImageMessage.Analysis,
                location: cvImageMessage.Location);
        }
    }

    private async void HandleFileUploadMessage(object? sender, FileUploadMessage fileUploadMessage)
    {
        try
        {
            // An image content type with a non-empty FileContents string takes the image path.
            // Anything else, including an image without FileContents, takes the file path when
            // bytes or a stream exist, and is ignored otherwise.
            if (fileUploadMessage.File.FileContentType.StartsWith("image") && !string.IsNullOrEmpty(fileUploadMessage.File.FileContents))
            {
                await UploadImageForCollection(fileUploadMessage.KnowledgeCollectionId ?? string.Empty, fileUploadMessage.File.FileContents, filename: fileUploadMessage.File.FileName);
            }
            else if (fileUploadMessage.File.FileContentBytes != null || fileUploadMessage.File.FileStream != null)
            {
                await UploadFileForCollection(fileUploadMessage.KnowledgeCollectionId ?? string.Empty, fileUploadMessage.File.FileName, fileUploadMessage.File.FileContentBytes, fileUploadMessage.File.FileStream, fileUploadMessage.File.FileContentType);
            }
        }
        catch (Exception exception)
        {
            // UploadFileForCollection throws when no upload session is created, for example for a
            // blank collection id. That exception ends here and is only logged.
            logger.LogError(exception, "Problem uploading file to knowledge collection: {Message}", exception.Message);
        }
    }

    private async void HandleVideoRecordingCaptureMessage(object? sender, VideoRecordingCaptureMessage videoRecordingCaptureMessage)
    {
        // Both the collection id and the recording id must be present; otherwise the message is
        // ignored.
        if (!string.IsNullOrWhiteSpace(videoRecordingCaptureMessage.KnowledgeCollectionId) &&
            !string.IsNullOrWhiteSpace(videoRecordingCaptureMessage.RecordingId))
        {
            if (videoRecordingCaptureMessage.Type == VideoRecordingCaptureMessageType.VideoRecordingCaptured)
            {
                try
                {
                    await UploadVideoRecordingForCollection(
                        videoRecordingCaptureMessage.KnowledgeCollectionId,
                        videoRecordingCaptureMessage.RecordingId,
                        videoRecordingCaptureMessage.ServerCallId);
                }
                catch (Exception exception)
                {
                    // UploadVideoRecordingForCollection throws before its own try block when no
                    // session is created. That exception is logged here without a user
                    // notification.
                    logger.LogError(exception, "Problem uploading video to knowledge collection: {Message}", exception.Message);
                }
            }
        }
    }

    /// <summary>
    /// Tracks the call's shared map container. On Connect it registers the collection-updated
    /// callback, then either refreshes from the shared time or, when no time has been shared yet,
    /// seeds it from the server's LastUpdated.
    /// </summary>
    private async void HandleCallContainerMessage(object? sender, CallContainerMessage message)
    {
        if (message.Type == CallContainerMessageType.Connect)
        {
            _callSharedMapContainer = message.Container;

            if (_callSharedMapContainer != null)
            {
                // UpdateActiveCollectionAsync refetches only when the server copy it loads is
                // older than the time passed to the callback.
                _callSharedMapContainer.RegisterCollectionUpdatedCallback(async (DateTime lastUpdated) =>
                {
                    await UpdateActiveCollectionAsync(lastUpdated);
                });

                if (!string.IsNullOrEmpty(ActiveCallCollectionId))
                {
                    // Reads any time already written to the container, for example by the browser.
                    DateTime? lastUpdated = await _callSharedMapContainer.GetCollectionUpdatedTimeAsync();

                    if (lastUpdated.HasValue)
                    {
                        await UpdateActiveCollectionAsync(lastUpdated.Value);
                    }
                    else
                    {
                        // Call container is also accessed in the browser when call capture diagnostics is enabled; only perform this initialization
                        // if no shared time has been set (because the browser will have already initialized this value).
                        KnowledgeCollection? kc = await GetKnowledgeCollectionAsync(ActiveCallCollectionId);

                        if (kc != null)
                        {
                            // Seeds the shared time so that the container's value starts equal to
                            // the server's LastUpdated.
                            await _callSharedMapContainer.SetCollectionUpdatedTimeAsync(kc.LastUpdated);
                        }
                    }
                }
            }
            else
            {
                logger.LogError("HandleCallContainerMessage: Call container is null.");
            }
        }
        else if (message.Type == CallContainerMessageType.Disconnect)
        {
            // Cleared so AddItemToCollection and AddOrUpdateCollections stop writing to the
            // container of a finished call.
            _callSharedMapContainer = null;
        }
        else if (message.Type == CallContainerMessageType.CreateFailure)
        {
            logger.LogError("HandleCallContainerMessage: Failed to create a call container for this call.");
        }
    }

    #region Meeting Collections

    /// <summary>
    /// Returns the meeting's collection, creating it if none exists, and makes sure the user is a
    /// collaborator. Returns null for guests or when no user is signed in.
    /// </summary>
    public async Task<KnowledgeCollection?> GetOrCreateCollectionForMeetingAsync(string meetingId, bool isTeamsMeeting, string? newCollectionName)
    {
        KnowledgeCollection? collection = null;

        if (authService?.User?.UserId != null && !authService.User.IsGuest)
        {
            // Add the meeting to a knowledge collection; get the collection first if it exists
            collection = await GetKnowledgeCollectionForItem(KnowledgeItemType.Meeting, meetingId);

            // Need to create a collection and add the meeting if this one hasn't been captured yet
            if (collection == null)
            {
                collection = await CreateCollectionForMeetingAsync(meetingId, isTeamsMeeting, newCollectionName);
            }

            // Runs for existing and newly created collections alike. For a collection the user
            // just created, AuthorId matches and no collaborator call is made.
            collection = await GiveSelfAccessToKnowledgeCollection(collection);
        }

        return collection;
    }

    /// <summary>
    /// Creates a collection holding one MeetingKnowledgeItem. When newCollectionName is null or
    /// empty, the collection gets the default author-and-time name while the item keeps an empty
    /// name.
    /// </summary>
    public async Task<KnowledgeCollection?> CreateCollectionForMeetingAsync(string meetingId, bool isTeamsMeeting, string? newCollectionName)
    {
        KnowledgeCollection? collection = null;

        if (authService?.User?.UserId != null && !authService.User.IsGuest)
        {
            // Create a new knowledge collection with the meeting
            MeetingKnowledgeItem meetingItem = new()
            {
                AuthorId = authService.User?.UserId ?? string.Empty,
                Author = authService.User?.Name ?? Strings.Unknown,
                ItemType = KnowledgeItemType.Meeting,
                MeetingId = meetingId,
                Name = newCollectionName ?? string.Empty,
                DisplayName = newCollectionName ?? string.Empty,
                IsTeamsMeeting = isTeamsMeeting
            };

            var result = await CreateNewKnowledgeCollection(
                !string.IsNullOrEmpty(newCollectionName) ? newCollectionName : GenerateKnowledgeCollectionDefaultName(),
                null,
                [meetingItem]);

            // A Conflict status means a collection for this meeting already exists, so it is
            // looked up by the meeting id. Any other failure returns null.
            if (result.ResultObj != null)
            {
                collection = result.ResultObj;
            }
            else if (result.StatusCode == System.Net.HttpStatusCode.Conflict)
            {
                // Get the collection due to conflict.
                collection = await GetKnowledgeCollectionForItem(KnowledgeItemType.Meeting, meetingId);
            }
        }

        return collection;
    }

    /// <summary>
    /// Creates an empty collection with the default name. Returns null when no user is signed in or
    /// the server call fails. Unlike the meeting methods, this one does not exclude guests.
    /// </summary>
    public async Task<KnowledgeCollection?> CreateNewCollection()
    {
        if (authService?.User?.UserId == null)
        {
            Console.WriteLine("AuthService is null. Unable to retrieve user information.");
            return null;
        }

        var result = await CreateNewKnowledgeCollection(GenerateKnowledgeCollectionDefaultName(), null);

        return result.ResultObj;
    }

    #endregion

    /// <summary>
    /// Applies adds first, then removes, one user at a time. After the first failure, success stays
    /// false and the remaining users are skipped. For example, with add [a, b] and remove [c], if
    /// adding a fails then b and c are never sent and the method returns false. Empty user strings
    /// are skipped and do not affect success.
    /// </summary>
    private async Task<bool> AddOrRemoveCollaboratorsAsync(string id, List<string> usersToAdd, List<string> usersToRemove)
    {
        var success = true;

        foreach (var user in usersToAdd)
        {
            if (!string.IsNullOrEmpty(user) && success)
            {
                success = await knowledgeCollectionWebProvider.AddCollaboratorToKnowledgeCollectionAsync(id, user);
            }
        }

        foreach (var user in usersToRemove)
        {
            if (!string.IsNullOrEmpty(user) && success)
            {
                success = await knowledgeCollectionWebProvider.RemoveCollaboratorFromKnowledgeCollectionAsync(id, user);
            }
        }

        return success;
    }

    /// <summary>
    /// Makes the signed-in user a collaborator when they are neither the author nor listed in
    /// SharedWith, then refetches so the returned and cached copies include the change. The add
    /// result is not checked, and if the refetch returns null the method returns null.
    /// </summary>
    private async Task<KnowledgeCollection?> GiveSelfAccessToKnowledgeCollection(KnowledgeCollection? collection)
    {
        string? userId = authService?.User?.UserId;

        if (userId != null &&
            collection != null &&
            collection.AuthorId != userId &&
            !collection.SharedWith.Contains(userId))
        {
            await knowledgeCollectionWebProvider.AddCollaboratorToKnowledgeCollectionAsync(collection.Id, userId);
            collection = await GetKnowledgeCollectionAsync(collection.Id);
        }

        return collection;
    }

    /// <summary>
    /// Replaces the collaborator list of a cached open collection with sharedWith by sending only
    /// the differences. Closed or uncached collections return false without a server call.
    /// </summary>
    public async Task<bool> ShareCollectionAsync(string id, List<string> sharedWith)
    {
        var shared = false;

        if (!string.IsNullOrEmpty(id))
        {
            KnowledgeCollection? collection = KnowledgeCollections.FirstOrDefault(c => c.Id.Equals(id) && c.State == KnowledgeCollectionState.Open);

            if (collection != null)
            {
                List<string> previouslySharedWith = collection.SharedWith;
                // For example, previously [a, b] and requested [b, c] give usersToAdd = [c] and
                // usersToRemove = [a]. Identical lists give two empty sets, and nothing is sent or
                // notified.
                var usersToAdd = sharedWith.Except(previouslySharedWith).ToList();
                var usersToRemove = previouslySharedWith.Except(sharedWith).ToList();

                if (usersToAdd.Any() || usersToRemove.Any())
                {
                    if (await AddOrRemoveCollaboratorsAsync(id, usersToAdd, usersToRemove))
                    {
                        // The local list is replaced only on full success, with empty entries
                        // dropped. After a partial failure, collaborators already changed on the
                        // server are not reflected in SharedWith.
                        collection.SharedWith = sharedWith.Where(sw => !string.IsNullOrEmpty(sw)).ToList();
                        NotificationHelper.RaiseInfo(KnowledgeCollectionNotificationCode.CollectionShared);
                        shared = true;
                    }
                    else
                    {
                        NotificationHelper.RaiseInfo(KnowledgeCollectionNotificationCode.CollectionSharedFailed);
                    }

                    // Raised whether or not the server calls succeeded.
                    OnPropertyChanged(nameof(KnowledgeCollections));
                }
            }
        }

        return shared;
    }

    /// <summary>
    /// Syncs sharing first, then marks an open cached collection Closed and saves it. The Closed
    /// state is set locally before the server call and set back to Open if the update returns null.
    /// </summary>
    public async Task CloseCollection(string id, List<string> sharedWith)
    {
        if (!string.IsNullOrEmpty(id))
        {
            // Runs while the collection is still open, because ShareCollectionAsync ignores closed
            // collections.
            await ShareCollectionAsync(id, sharedWith);
            KnowledgeCollection? collection = KnowledgeCollections.FirstOrDefault(c => c.Id.Equals(id) && c.State == KnowledgeCollectionState.Open);

            if (collection != null)
            {
                // Update the KC as modified/closed
                collection.State = KnowledgeCollectionState.Closed;

                if (await knowledgeCollectionWebProvider.UpdateKnowledgeCollectionAsync(collection.Id, collection) != null)
                {
                    // All good
                    OnPropertyChanged(nameof(KnowledgeCollections));
                    NotificationHelper.RaiseInfo(KnowledgeCollectionNotificationCode.CollectionClosed, collection.Name);
                }
                else
                {
                    collection.State = KnowledgeCollectionState.Open;
                    Console.WriteLine("CollectionService::CloseCollection: Something went wrong from the server when closing a collection " + collection.Name);
                    NotificationHelper.RaiseError(KnowledgeCollectionNotificationCode.ErrorClosingCollection, collection.Name);
                }
            }
        }
    }

    /// <summary>
    /// Cache-only lookup by exact id. Null or empty ids return null without scanning.
    /// </summary>
    public KnowledgeCollection? GetCachedKnowledgeCollection(string? id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        return GetCachedKnowledgeCollection(x => x.Id == id);
    }

    /// <summary>
    /// Fetches the ids not already cached, one request at a time in the given order. Ids the server
    /// cannot return are skipped.
    /// </summary>
    public async Task PreloadCachedKnowledgeCollection(params string[] ids)
    {
        foreach (string id in ids)
        {
            // Check whether it's already cached
            KnowledgeCollection? kc = GetCachedKnowledgeCollection(x => x.Id == id);

            if (kc == null)
            {
                kc = await knowledgeCollectionWebProvider.GetKnowledgeCollectionAsync(id);

                // Cache all of the results
                if (kc != null)
                {
                    this.AddOrUpdateCollections([kc]);
                }
            }
        }
    }

    /// <summary>
    /// Queries the server for any non-empty id, even when the collection is cached, and merges the
    /// result into the cache. An empty id returns null without a request.
    /// </summary>
    public async Task<KnowledgeCollection?> GetKnowledgeCollectionAsync(string id)
    {
        KnowledgeCollection? kc = !string.IsNullOrEmpty(id) ? await knowledgeCollectionWebProvider.GetKnowledgeCollectionAsync(id) : null;
        if (kc != null)
        {
            AddOrUpdateCollections([kc]);
        }

        return kc;
    }

    /// <summary>
    /// Finds the collection that holds an item of this type and reference id, checking the cache
    /// first and the server second. A server hit is cached, so later lookups stay local.
    /// </summary>
    public async Task<KnowledgeCollection?> GetKnowledgeCollectionForItem(KnowledgeItemType itemType, string itemReferenceId)
    {
        // We have a cached folder already, just return it
        KnowledgeCollection? kc = KnowledgeCollections.FirstOrDefault(collection =>
            collection.Items.Find(item => item.ItemType == itemType && item.ReferenceId == itemReferenceId) != null);

        // Need to fetch it from the server
        if (kc == null)
        {
            kc = await knowledgeCollectionWebProvider.FindKnowledgeCollectionForItemAsync(itemType, itemReferenceId);

            // Cache all of the results
            if (kc != null)
            {
                AddOrUpdateCollections([kc]);
            }
        }

        return kc;
    }

    public async Task<List<CallDetails>?> GetKnowledgeCollectionCallsAsync(string id)
    {
        return await knowledgeCollectionWebProvider.GetKnowledgeCollectionCallsAsync(id);
    }

    /// <summary>
    /// Searches the active collection's call list by server call id. With no server call id the
    /// search compares against an empty string, and a null call list gives null.
    /// </summary>
    public async Task<CallDetails?> GetActiveCallDetailsAsync()
    {
        string serverCallId = await callService.GetServerCallIdAsync() ?? string.Empty;
        return (await GetKnowledgeCollectionCallsAsync(ActiveCallCollectionId))?.Find(details => details.ServerCallId == serverCallId);
    }

    /// <summary>
    /// Queries the server only when loadMore is true and fewer authored ids than
    /// maxCollectionsToLoad are cached. For example, a max of 20 with 5 cached ids queries for up
    /// to 20, while 20 or more cached ids make no query. The result is every cached authored
    /// collection, so it can hold more than maxCollectionsToLoad.
    /// </summary>
    public async Task<List<KnowledgeCollection>> GetAuthoredCollectionsAsync(int maxCollectionsToLoad, bool loadMore = true)
    {
        if (authoredCollectionIds.Count < maxCollectionsToLoad && loadMore)
        {
            // Don't need to call this function anymore if we have sufficient cached authored collections (corner case - user deletes a KC),
            KnowledgeCollectionQueryFilter queryFilter = new()
            {
                PageSize = maxCollectionsToLoad,
                AuthoredOnly = true
            };

            KnowledgeCollectionsResult? result = await knowledgeCollectionWebProvider.GetMyKnowledgeCollectionsAsync(queryFilter);
            AddOrUpdateCollections(result?.KnowledgeCollections);
        }

        return KnowledgeCollections.Where(kc => authoredCollectionIds.Contains(kc.Id)).ToList();
    }

    /// <summary>
    /// Same rule as GetAuthoredCollectionsAsync, using ExcludeAuthored instead of AuthoredOnly and
    /// counting sharedCollectionIds.
    /// </summary>
    public async Task<List<KnowledgeCollection>> GetSharedWithCollectionsAsync(int maxCollectionsToLoad, bool loadMore = true)
    {
        if (sharedCollectionIds.Count < maxCollectionsToLoad && loadMore)
        {
            // Don't need to call this function anymore if we have sufficient cached shared collections (corner case - user deletes a KC),
            KnowledgeCollectionQueryFilter queryFilter = new()
            {
                PageSize = maxCollectionsToLoad,
                ExcludeAuthored = true
            };

            KnowledgeCollectionsResult? result = await knowledgeCollectionWebProvider.GetMyKnowledgeCollectionsAsync(queryFilter);
            AddOrUpdateCollections(result?.KnowledgeCollections);
        }

        return KnowledgeCollections.Where(kc => sharedCollectionIds.Contains(kc.Id)).ToList();
    }

    /// <summary>
    /// Loads the first page with a default filter and stores its continuation token.
    /// FilteredCollectionIds is not touched here.
    /// </summary>
    public async Task GetMyKnowledgeCollectionsAsync()
    {
        KnowledgeCollectionsResult? result = await knowledgeCollectionWebProvider.GetMyKnowledgeCollectionsAsync(new());

        if (result != null)
        {
            nextPage = result.HasMoreResults ? result.NextPage : null;
            AddOrUpdateCollections(result.KnowledgeCollections);
        }
    }

    // Returns true if more results are found.
    public async Task<bool> GetFilteredCollectionsAsync(string? searchTerm, bool authoredOnly, bool excludeAuthored)
    {
        // Starts a new filtered listing. The previous filtered ids are cleared before the request,
        // so a failed request leaves an empty result and no next page. Returns true when the
        // server reported more results.
        FilteredCollectionIds.Clear();

        _queryFilter = new()
        {
            AuthoredOnly = authoredOnly,
            ExcludeAuthored = excludeAuthored,
            SearchTerm = searchTerm
        };

        KnowledgeCollectionsResult? result = await knowledgeCollectionWebProvider.GetMyKnowledgeCollectionsAsync(_queryFilter);

        if (result != null)
        {
            nextPage = result.HasMoreResults ? result.NextPage : null;
            AddOrUpdateCollections(result.KnowledgeCollections);
            UpdateFilteredCollections(result.KnowledgeCollections);
        }
        else
        {
            nextPage = null;
        }

        // Raised on both paths, because the ids were cleared even when the request failed.
        OnPropertyChanged(nameof(FilteredCollectionIds));
        return nextPage != null;
    }

    /// <summary>
    /// Fetches collections that changed after the newest one in the current filtered view. It
    /// reuses the last filter with After set to that collection's LastUpdated, StartTime set to its
    /// StartTime and Before cleared. With an empty filtered view After is null, so the whole filter
    /// is queried again.
    /// </summary>
    public async Task GetNewCollections()
    {
        // Find the most recently updated collection matching the current filter to use for pagination. KnowledgeCollections
        // may contain other items not matching the current filter.
        KnowledgeCollection? newest = KnowledgeCollections.Where(kc => FilteredCollectionIds.Contains(kc.Id)).MaxBy(kc => kc.LastUpdated);
        // Cloned so the pagination fields do not change the stored filter that later calls reuse.
        KnowledgeCollectionQueryFilter queryFilter = _queryFilter?.Clone() ?? new();
        queryFilter.After = newest?.LastUpdated;
        queryFilter.Before = null;
        queryFilter.StartTime = newest?.StartTime;

        KnowledgeCollectionsResult? result = await knowledgeCollectionWebProvider.GetMyKnowledgeCollectionsAsync(queryFilter);

        if (result != null)
        {
            AddOrUpdateCollections(result.KnowledgeCollections);
            UpdateFilteredCollections(result.KnowledgeCollections);
            OnPropertyChanged(nameof(FilteredCollectionIds));
        }
    }

    /// <summary>
    /// Refreshes newer collections first, then follows the stored continuation token for the next
    /// page. The return value tells the caller whether yet another page exists.
    /// </summary>
    public async Task<bool> GetNextPage()
    {
        await GetNewCollections();

        if (nextPage != null)
        {
            KnowledgeCollectionsResult? result = await knowledgeCollectionWebProvider.GetNextPageAsync(nextPage);

            if (result != null)
            {
                nextPage = result.HasMoreResults ? result.NextPage : null;
                AddOrUpdateCollections(result.KnowledgeCollections);
                UpdateFilteredCollections(result.KnowledgeCollections);
            }
            else
            {
                nextPage = null;
            }
        }

        OnPropertyChanged(nameof(FilteredCollectionIds));
        return nextPage != null;
    }

    /// <summary>
    /// Merges fetched collections into the cache. Author and shared ids are recorded only when a
    /// user is signed in: a collection goes to authoredCollectionIds when the user authored it, and
    /// to sharedCollectionIds when someone else authored it and SharedWith contains the user.
    /// </summary>
    private void AddOrUpdateCollections(IEnumerable<KnowledgeCollection>? collections)
    {
        // Null or empty input changes nothing and raises no notifications.
        if (collections != null && collections.Count() > 0)
        {
            var userId = authService.User?.UserId;

            if (userId != null)
            {
                var authoredIds = collections.Where(c => c.AuthorId == userId).Select(c => c.Id);
                authoredCollectionIds.AddRange(authoredIds, out var newAuthored, out _);

                var sharedIds = collections.Where(c => c.AuthorId != userId && c.SharedWith.Contains(userId)).Select(c => c.Id);
                sharedCollectionIds.AddRange(sharedIds, out _, out _);
            }

            // Change notifications below depend only on the collections this merge reports in
            // updated.
            KnowledgeCollections.AddRange(collections, out var updated, out _);

            if (updated.Count > 0)
            {
                // At least one collection was added or updated
                OnPropertyChanged(nameof(KnowledgeCollections));

                // FilteredCollectionIds is notified only when one of the changed collections is in
                // the current filter result.
                if (updated.Exists(kc => FilteredCollectionIds.Contains(kc.Id)))
                {
                    OnPropertyChanged(nameof(FilteredCollectionIds));
                }

                // When the active call's collection is among the changed ones, its new LastUpdated
                // is written to the shared container without awaiting the write.
                if (!string.IsNullOrEmpty(ActiveCallCollectionId) && _callSharedMapContainer != null)
                {
                    KnowledgeCollection? collection = updated.Find(collection => collection.Id == ActiveCallCollectionId);

                    if (collection != null)
                    {
                        _ = _callSharedMapContainer.SetCollectionUpdatedTimeAsync(collection.LastUpdated);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds the result ids to the filtered set without raising a notification; callers raise the
    /// FilteredCollectionIds change themselves.
    /// </summary>
    private void UpdateFilteredCollections(IEnumerable<KnowledgeCollection> collections)
    {
        var collectionIds = collections.Select(kc => kc.Id);
        FilteredCollectionIds.AddRange(collectionIds, out _, out _);
    }

    #region End of Call Notes

    /// <summary>
    /// The end-of-call notes methods pass straight through to the web provider, and only
    /// SubmitEndOfCallNotesResultAsync adds a notification.
    /// </summary>
    public async Task<EndOfCallNotesResult?> GetCurrentEndOfCallNotesResultAsync(string knowledgeCollectionId, string serverCallId)
    {
        return await knowledgeCollectionWebProvider.GetCurrentEndOfCallNotesResultAsync(knowledgeCollectionId, serverCallId);
    }

    public async Task<EndOfCallNotesResult?> CheckoutEndOfCallNotesResultAsync(string knowledgeCollectionId, string serverCallId)
    {
        return await knowledgeCollectionWebProvider.CheckoutEndOfCallNotesResultAsync(knowledgeCollectionId, serverCallId);   
    }

    public async Task<EndOfCallNotesResult?> ExpireEndOfCallNotesLockAsync(string knowledgeCollectionId, string serverCallId)
    {
        return await knowledgeCollectionWebProvider.ExpireEndOfCallNotesLockAsync(knowledgeCollectionId, serverCallId);
    }

    /// <summary>
    /// Raises EndOfCallNotesUpdated or EndOfCallNotesUpdateFailed based on the server's boolean
    /// result, then returns that result.
    /// </summary>
    public async Task<bool> SubmitEndOfCallNotesResultAsync(string knowledgeCollectionId, string serverCallId, string summary)
    {
        bool success = await knowledgeCollectionWebProvider.SubmitEndOfCallNotesResultAsync(knowledgeCollectionId, serverCallId, summary);

        NotificationHelper.RaiseInfo(success 
            ? KnowledgeCollectionNotificationCode.EndOfCallNotesUpdated 
            : KnowledgeCollectionNotificationCode.EndOfCallNotesUpdateFailed);

        return success;
    }

    #endregion

    /// <summary>
    /// Asks the report endpoint at baseUri to build a PDF for the collection, then adds the
    /// returned file to the collection as a FileKnowledgeItem. Progress is announced with
    /// ReportGenerationMessage started, finished or error messages.
    /// </summary>
    public async Task GenerateCollectionReportAsync(string baseUri, string collectionId, string brand)
    {
        try
        {
            if (ReportInProgress)
            {
                // Generation currently processing
                return;
            }

            ReportInProgress = true;
            MessengerService.Send(new ReportGenerationMessage(ReportGenerationMessageType.ReportStarted));

            var http = httpClientFactory.CreateClient();

            // Call summaries are requested only when the CallTranscription feature is enabled and
            // ReportsIncludeCallSummary is true; a missing setting counts as false.
            bool includeCallSummary = await appConfigurationService.IsEnabledAsync("CallTranscription")
                    && (appConfigurationService.EffectiveSettings?.ReportsIncludeCallSummary?.EffectiveValue ?? false);

            // When the server does not enforce delegated-only SharePoint read access, acquire an
            // application-only SharePoint token in this procedure; otherwise let the server
            // resolve or reject any application token.
            var tryAppToken = !(appConfigurationService.EffectiveSettings?.UseOnlyDelegatedPermissionsForSharePointRead?.EffectiveValue ?? true);

            // tryAppToken is true only when UseOnlyDelegatedPermissionsForSharePointRead is
            // present and false; a missing setting gives false. The report URL carries the
            // collection id, capture drive id, graph URL, brand, author name and both flags as
            // query values.
            HttpRequestMessage request = new()
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri($"{baseUri}generatepdf?" +
                                        $"knowledgeCollectionId={collectionId}&" +
                                        $"knowledgeCaptureDriveId={settingsProvider.KnowledgeCollectionServiceSettings.KnowledgeCaptureDriveId}&" +
                                        $"graphUrl={settingsProvider.SearchServiceSettings.GraphUrl}&" +
                                        $"brand={brand}&" +
                                        $"reportGeneratedBy={authService.User?.Name ?? string.Empty}&" +
                                        $"includeCallSummary={includeCallSummary}&" +
                                        $"tryAppToken={tryAppToken}")
            };

            var response = await http.SendAsync(request);

            if (response.IsSuccessStatusCode)
            {
                // A success response whose body reads as null sends neither a finished nor an
                // error message.
                var uploadResult = await response.Content.ReadFromJsonAsync<UploadReportResult>();

                if (uploadResult != null)
                {
                    // Add item to collection and cache for report
                    Models.KnowledgeCollection.FileKnowledgeItem item = new()
                    {
                        AuthorId = authService.User?.UserId ?? string.Empty,
                        Author = authService.User?.Name ?? Strings.Unknown,
                        ItemType = KnowledgeItemType.File,
                        Url = uploadResult.SharePointUrl ?? string.Empty,
                        Name = uploadResult.FileName,
                        DisplayName = uploadResult.FileName,
                        DriveId = uploadResult.DriveId,
                        ContentType = "application/pdf"
                    };

                    // Goes through AddItemToCollection, so the report is added only when the
                    // collection is cached and open.
                    await AddItemToCollection(collectionId, item);

                    MessengerService.Send(new ReportGenerationMessage(ReportGenerationMessageType.ReportFinished));
                }
            }
            else
            {
                // A non-success status sends an error message and raises a ReportGenerationFailed
                // info notification. Exceptions caught below only send the error message.
                MessengerService.Send(new ReportGenerationMessage(ReportGenerationMessageType.ReportError));
                NotificationHelper.RaiseInfo(KnowledgeCollectionNotificationCode.ReportGenerationFailed);
            }
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "Problem generating knowledge collection report: {Message}", exception.Message);
            MessengerService.Send(new ReportGenerationMessage(ReportGenerationMessageType.ReportError));
        }
        finally
        {
            ReportInProgress = false;
        }
    }

    /// <summary>
    /// Asks the server for a guest token for the current call's server call id. Returns null
    /// without a request when there is no server call id, or when the user is a guest or not signed
    /// in.
    /// </summary>
    public async Task<string?> GetGuestTokenForActiveCallAsync(bool createAccess,
                                                               string guestAcsId = "",
                                                               string driveId = "")
    {
        string serverCallId = await callService.GetServerCallIdAsync() ?? string.Empty;
        if (!string.IsNullOrWhiteSpace(serverCallId))
        {
            if (authService?.User?.UserId != null && !authService.User.IsGuest)
            {
                return await knowledgeCollectionWebProvider.GetGuestTokenForCallAsync(
                    serverCallId,
                    createAccess,
                    authService.User?.Name ?? Strings.Unknown,
                    guestAcsId,
                    driveId);
            }
        }

        return null;
    }

    /// <summary>
    /// Decides whether the user can upload by creating, then deleting, a throwaway upload session.
    /// The cached answer is keyed only by the capture drive id, so within the window a result
    /// probed with one collection id is returned for any id.
    /// </summary>
    public async Task<bool> CanUploadToCollectionAsync(string id)
    {
        // Check the cached network permission probe first. It's invalidated by drive
        // and expiry.
        var cachedPermission = _cachedUploadPermission;
        // A probe made at time T is reused until T plus 10 minutes while KnowledgeCaptureDriveId
        // stays the same. A new drive id, or a call at T plus 10 minutes or later, probes again.
        if (cachedPermission is not null &&
            cachedPermission.DriveId == settingsProvider.KnowledgeCollectionServiceSettings.KnowledgeCaptureDriveId &&
            DateTime.UtcNow < cachedPermission.ExpiryTimeUtc)
        {
            return cachedPermission.CanUpload;
        }

        bool canUpload = false;

        try
        {
            // The GUID file name is different for every probe, so repeated probes request separate
            // sessions.
            var guid = Guid.NewGuid().ToString();
            GraphUploadSession? uploadSession = await knowledgeCollectionWebProvider.CreateUploadSessionForCollection(id, guid, authService.User?.Name ?? Strings.Unknown, KnowledgeItemType.File);

            if (!string.IsNullOrWhiteSpace(uploadSession?.UploadUrl))
            {
                // Cleanup - remove the session so that no file is created
                // File will eventually be deleted as an expired session resource
                canUpload = true;
                using var httpClient = httpClientFactory.CreateClient();
                using var request = new HttpRequestMessage()
                {
                    Method = HttpMethod.Delete,
                    RequestUri = new Uri(uploadSession.UploadUrl!)
                };
                // The delete response is ignored, because canUpload is already true once a session
                // URL was returned.
                _ = await httpClient.SendAsync(request);
            }
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "Problem determining write access to collection {Message}", exception.Message);
        }

        // Cache the result until the drive changes or the validity window expires.
        _cachedUploadPermission = new CachedUploadPermission(
            settingsProvider.KnowledgeCollectionServiceSettings.KnowledgeCaptureDriveId,
            canUpload,
            DateTime.UtcNow.AddMinutes(10));

        // Failures, including exceptions, are cached as false for the same ten minutes. Uploads
        // then stay reported as not allowed until the entry expires or a configuration message
        // clears it.
        return canUpload;
    }

    /// <summary>
    /// True only when UseOnlyDelegatedPermissionsForSharePointWrite is present and false. A missing
    /// setting counts as delegated-only, which makes this false.
    /// </summary>
    private bool CanWriteWithApplicationToken
    {
        get
        {
            // When the server enforces delegated-only writes, application tokens are ignored.
            var useOnlyDelegated = appConfigurationService.EffectiveSettings?.UseOnlyDelegatedPermissionsForSharePointWrite?.EffectiveValue ?? true;
            return !useOnlyDelegated;
        }
    }

    /// <summary>
    /// Creates an upload session for an image and hands the upload to the content management
    /// service; the item is added to the collection later, when its ItemUploaded message arrives.
    /// Failures, including a missing session, are logged and reported as ItemUploadFailed instead
    /// of thrown.
    /// </summary>
    public async Task UploadImageForCollection(string collectionId,
                                               string imageReferenceOrUrl,
                                               string serverCallId = "",
                                               string blobUrl = "",
                                               CVAnalysis? analysis = null,
                                               string filename = "",
                                               GeoCoordinate? location = null,
                                               string? remoteCaptureUuid = null,
                                               string? sourceImageId = null)
    {
        // A blank reference returns before any session is created, and no notification is raised.
        if (string.IsNullOrWhiteSpace(imageReferenceOrUrl))
        {
            return;
        }

        // The default name is 'image-' plus the local time as year_month_day.hour_minute_second
        // and '.jpeg', so two captures in the same second get the same name.
        if (string.IsNullOrEmpty(filename))
        {
            // Empty file name chosen by user; assign a name based on date time
            filename = "image-" + DateTime.Now.ToString("yyyy_MM_dd.HH_mm_ss") + ".jpeg";
        }

        try
        {
            // Only allow uploading through one API project for now
            GraphUploadSession? uploadSession;

            // A server call id selects the call's upload session. A remote capture uuid supplies
            // the guest access token of the matching local upload, and an empty string is sent
            // when none matches.
            if (!string.IsNullOrWhiteSpace(serverCallId))
            {
                var accessToken = !string.IsNullOrWhiteSpace(remoteCaptureUuid) ?
                    remoteCaptureService.CurrentLocalUploads.FirstOrDefault(u => u.CaptureUuid.Equals(remoteCaptureUuid))?.GuestAccessToken : null;

                uploadSession = await knowledgeCollectionWebProvider.CreateUploadSessionForCall(serverCallId,
                                                                                                filename,
                                                                                                guestToken: accessToken ?? string.Empty,
                                                                                                authService.User?.Name ?? Strings.Unknown,
                                                                                                KnowledgeItemType.Image);
            }
            else
            {
                uploadSession = await knowledgeCollectionWebProvider.CreateUploadSessionForCollection(collectionId, filename, authService.User?.Name ?? Strings.Unknown, KnowledgeItemType.Image);
            }

            // The exception is caught below and becomes an ItemUploadFailed notification.
            if (uploadSession == null)
            {
                throw new InvalidOperationException("Problem creating upload session for " + filename);
            }

            // HandleContentManagementMessage reads CollectionId, ServerCallId, RemoteCaptureUuid
            // and SourceItemId from the context of ItemUploaded messages to build and add the
            // image item.
            KnowledgeCollectionContext context = new(collectionId, ServerCallId: serverCallId, RemoteCaptureUuid: remoteCaptureUuid, SourceItemId: sourceImageId);
            await contentManagementService.UploadImageAsync(filename, imageReferenceOrUrl, string.Empty, blobUrl, context, analysis, location, uploadSession);
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "Problem uploading image to knowledge collection: {Message}", exception.Message);
            KCItemResult itemResult = new()
            {
                CollectionId = collectionId,
                ItemType = KnowledgeItemType.Image,
                Result = KCItemResultCode.GenericError
            };
            NotificationHelper.RaiseError(KnowledgeCollectionNotificationCode.ItemUploadFailed, itemResult);
        }
    }

    /// <summary>
    /// Creates a session for a recording named recordingId, an underscore, the local time and
    /// '.mp4', then starts the upload. A blank collection id or a failed session throws
    /// InvalidOperationException to the caller; errors from the upload itself are logged and
    /// reported as ItemUploadFailed.
    /// </summary>
    public async Task UploadVideoRecordingForCollection(string collectionId, string recordingId, string serverCallId = "")
    {
        var fileName = recordingId + "_" + DateTime.Now.ToString("yyyy_MM_dd.HH_mm_ss") + ".mp4";
        GraphUploadSession? uploadSession = null;

        if (!string.IsNullOrWhiteSpace(collectionId))
        {
            // Only allow uploading through one API project for now
            uploadSession = !string.IsNullOrEmpty(serverCallId) ?
                // Currently only supporting az application tokens for calls with server call Id since handling of Guest calls is more complicated due to the need for desktop to handle guest token expiry
                await knowledgeCollectionWebProvider.CreateUploadSessionForCall(serverCallId, fileName, guestToken: string.Empty, authService.User?.Name ?? Strings.Unknown, KnowledgeItemType.VideoRecording) :
                await knowledgeCollectionWebProvider.CreateUploadSessionForCollection(collectionId, fileName, authService.User?.Name ?? Strings.Unknown, KnowledgeItemType.VideoRecording);
        }

        if (uploadSession == null)
        {
            throw new InvalidOperationException("Problem creating upload session for " + fileName);
        }

        try
        {
            // ItemId carries the recording id, which the video branch of
            // HandleContentManagementMessage stores as RecordingId.
            KnowledgeCollectionContext context = new(collectionId, ServerCallId: serverCallId, ItemId: recordingId);
            await contentManagementService.UploadVideoAsync(fileName, string.Empty, context, uploadSession);
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "Problem uploading video to knowledge collection: {Message}", exception.Message);
            KCItemResult itemResult = new()
            {
                CollectionId = collectionId,
                ItemType = KnowledgeItemType.VideoRecording,
                Result = KCItemResultCode.GenericError
            };
            NotificationHelper.RaiseError(KnowledgeCollectionNotificationCode.ItemUploadFailed, itemResult);
        }
    }

    /// <summary>
    /// Uploads a non-image file. Unlike the image method there is no try block, so a missing
    /// session or an upload error reaches the caller. Content types starting with 'video/' are
    /// registered as VideoRecording and all others as File.
    /// </summary>
    public async Task UploadFileForCollection(string collectionId, string fileName, byte[] fileContent, Stream fileStream, string contentType)
    {
        GraphUploadSession? uploadSession = null;

        if (!string.IsNullOrWhiteSpace(collectionId))
        {
            uploadSession = await knowledgeCollectionWebProvider.CreateUploadSessionForCollection(collectionId, fileName, authService.User?.Name ?? Strings.Unknown, contentType.StartsWith("video/") ? KnowledgeItemType.VideoRecording : KnowledgeItemType.File);
        }

        if (uploadSession == null)
        {
            throw new InvalidOperationException("Problem creating upload session for " + fileName);
        }

        // ContentType in the context lets HandleContentManagementMessage choose between a video
        // item and a file item when the upload finishes.
        KnowledgeCollectionContext context = new(collectionId, ContentType: contentType);
        await contentManagementService.UploadFileAsync(fileContent, fileStream, fileName, string.Empty, context, uploadSession);
    }

    /// <summary>
    /// Starts a rename of a SharePoint-backed item in a cached collection; the cached item changes
    /// later, through the ItemRenamed message. Other item kinds and unknown ids are ignored without
    /// a notification.
    /// </summary>
    public async Task RenameFileAsync(string collectionId, string itemId, string newName)
    {
        if (!string.IsNullOrEmpty(collectionId) && !string.IsNullOrEmpty(itemId))
        {
            // Only update the actual file on the server; the web refresh will update local cache
            var collection = KnowledgeCollections.FirstOrDefault(c => c.Id.Equals(collectionId));

            if (collection != null)
            {
                KnowledgeItem? item = collection.Items.Find(i => i.Id == itemId);

                if (item is ISharePointKnowledgeItem)
                {
                    try
                    {
                        // The pattern check above already ensures the cast succeeds; the fallback
                        // covers only a null DriveId.
                        var driveId = (item as ISharePointKnowledgeItem)?.DriveId ?? string.Empty;
                        await contentManagementService.RenameFileAsync(driveId, newName, new KnowledgeCollectionContext(collectionId, ItemId: itemId, ItemType: item.ItemType));
                    }
                    catch (Exception exception)
                    {
                        logger.LogError(exception, "Problem renaming the file: {Message}", exception.Message);
                        KCItemResult itemResult = new()
                        {
                            CollectionId = collectionId,
                            ItemType = item.ItemType,
                            Result = KCItemResultCode.GenericError
                        };
                        NotificationHelper.RaiseError(KnowledgeCollectionNotificationCode.ItemUpdateFailed, itemResult);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the analysis on the cached image, saves the item and, on success, replaces the cached
    /// item with the server copy and announces the analysis. When the save fails the method returns
    /// false, and the local Analysis keeps the new value.
    /// </summary>
    public async Task<bool> UpdateImageAnalysis(string collectionId, string imageId, CVAnalysis analysis)
    {
        if (!string.IsNullOrEmpty(collectionId) && !string.IsNullOrEmpty(imageId))
        {
            KnowledgeCollection? collection = KnowledgeCollections.FirstOrDefault(c => c.Id.Equals(collectionId));

            if (collection != null)
            {
                ImageKnowledgeItem? image = collection.Images.Find(i => i.Id == imageId);

                if (image != null)
                {
                    image.Analysis = analysis;
                    var apiResult = await knowledgeCollectionWebProvider.UpdateItemInCollection(collectionId, image);

                    if (apiResult.StatusCode.IsSuccessStatusCode() && apiResult.ResultObj != null)
                    {
                        UpdateItemInCollection(collection, apiResult.ResultObj);
                        MessengerService.Send(new CVAnalysisMessage(CVAnalysisMessageType.Available, image.Analysis, image));
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Sends an already stored analysis to listeners again. Images without an analysis send
    /// nothing.
    /// </summary>
    public void LoadCVAnalysisForImage(string collectionId, string imageId)
    {
        if (!string.IsNullOrEmpty(collectionId) && !string.IsNullOrEmpty(imageId))
        {
            KnowledgeCollection? collection = KnowledgeCollections.FirstOrDefault(c => c.Id.Equals(collectionId));

            if (collection != null)
            {
                ImageKnowledgeItem? image = collection.Images.Find(i => i.Id == imageId);

                if (image != null && image.Analysis != null)
                {
                    MessengerService.Send(new CVAnalysisMessage(CVAnalysisMessageType.Available, image.Analysis, image));
                }
            }
        }
    }

    #region Call Captures

    /// <summary>
    /// Asks the content management service to delete a SharePoint item. The cache changes later,
    /// when an ItemDeleted message with a collection id and item id arrives. A missing or
    /// non-SharePoint item is reported as DeleteFromCollectionFailed with type None.
    /// </summary>
    public async Task DeleteSharePointKnowledgeItemFromCollectionAsync(string? collectionId, string? itemId, bool bypassDeletingFromSharePoint)
    {
        if (!string.IsNullOrWhiteSpace(collectionId) && !string.IsNullOrWhiteSpace(itemId))
        {
            KnowledgeCollection? collection = KnowledgeCollections.FirstOrDefault(c => c.Id.Equals(collectionId));

            if (collection != null)
            {
                KnowledgeItem? item = collection.Items.Find(i => i.Id == itemId);

                if (item is ISharePointKnowledgeItem spItem)
                {
                    try
                    {
                        await contentManagementService.DeleteSharePointKnowledgeItemAsync(spItem.DriveId, new KnowledgeCollectionContext(collectionId, ItemId: itemId, ItemType: spItem.ItemType), bypassDeletingFromSharePoint);
                    }
                    catch (Exception exception)
                    {
                        logger.LogError(exception, "Problem deleting item from knowledge collection: {Message}", exception.Message);
                        KCItemResult itemResult = new()
                        {
                            CollectionId = collectionId,
                            ItemType = spItem.ItemType,
                            Result = KCItemResultCode.GenericError
                        };
                        NotificationHelper.RaiseError(KnowledgeCollectionNotificationCode.DeleteFromCollectionFailed, itemResult);
                    }
                }
                else
                {
                    KCItemResult itemResult = new()
                    {
                        CollectionId = collectionId,
                        ItemType = KnowledgeItemType.None,
                        Result = KCItemResultCode.GenericError
                    };
                    NotificationHelper.RaiseError(KnowledgeCollectionNotificationCode.DeleteFromCollectionFailed, itemResult);
                }
            }
        }
    }

    /// <summary>
    /// Saves an edited item to the collection that holds an item with the same type and
    /// ReferenceId, and updates the cache on success. Returns null when no collection is found or
    /// the save fails.
    /// </summary>
    public async Task<KnowledgeItem?> UpdateKnowledgeItem(KnowledgeItem? knowledgeItem)
    {
        if (knowledgeItem != null)
        {
            KnowledgeCollection? collection = await GetKnowledgeCollectionForItem(knowledgeItem.ItemType, knowledgeItem.ReferenceId);
            
            if (collection != null)
            {
                var apiResult = await knowledgeCollectionWebProvider.UpdateItemInCollection(collection.Id, knowledgeItem);

                if (apiResult.StatusCode.IsSuccessStatusCode() && apiResult.ResultObj != null)
                {
                    UpdateItemInCollection(collection, apiResult.ResultObj);
                    return apiResult.ResultObj;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// For example, user 'U', collection 'c1' and VideoRecording give
    /// 'KnowledgeCollections/U/c1/Recordings', and File gives 'KnowledgeCollections/U/c1/Files'.
    /// Image and other types get no suffix, and a null user uses Strings.Unknown as the folder
    /// name.
    /// </summary>
    public static string BuildSharePointDriveItemFolderPath(KnowledgeItemType knowledgeItemType, string collectionId, Models.User? user)
    {
        string userFolderName = user?.Name ?? Strings.Unknown;
        string path = $"KnowledgeCollections/{userFolderName}/{collectionId}";

        if (knowledgeItemType == KnowledgeItemType.CallRecording || knowledgeItemType == KnowledgeItemType.VideoRecording)
        {
            path += "/Recordings";
        }
        else if (knowledgeItemType == KnowledgeItemType.File)
        {
            path += "/Files";
        }

        return path;
    }

    #endregion

    /// <summary>
    /// Adds the meeting item to the KnowledgeCollection
    /// </summary>
    public async Task AddMeetingToCollection(string id, string meetingId, string topic, bool isTeamsMeeting)
    {
        // An empty meeting id adds nothing. The topic becomes both Name and DisplayName.
        if (!string.IsNullOrEmpty(meetingId))
        {
            MeetingKnowledgeItem meetingItem = new()
            {
                AuthorId = authService.User?.UserId ?? string.Empty,
                Author = authService.User?.Name ?? Strings.Unknown,
                ItemType = KnowledgeItemType.Meeting,
                MeetingId = meetingId,
                Name = topic,
                DisplayName = topic,
                IsTeamsMeeting = isTeamsMeeting
            };

            await AddItemToCollection(id, meetingItem);
        }
    }

    /// <summary>
    /// Saves the collection and merges the server copy into the cache. A null result leaves the
    /// cache unchanged and raises no notification.
    /// </summary>
    public async Task UpdateKnowledgeCollectionAsync(string id, KnowledgeCollection updatedKnowledgeCollection)
    {
        KnowledgeCollection? result = await knowledgeCollectionWebProvider.UpdateKnowledgeCollectionAsync(id, updatedKnowledgeCollection);
        if (result != null)
        {
            AddOrUpdateCollections([result]);
        }
    }

    /// <summary>
    /// Deletes only collections present in the cache; an uncached id returns false with no server
    /// call and no notification. On success the collection and its filtered id are removed, while
    /// authoredCollectionIds and sharedCollectionIds keep the id.
    /// </summary>
    public async Task<bool> DeleteKnowledgeCollectionAsync(string id)
    {
        var success = false;
        KnowledgeCollection? toDelete = KnowledgeCollections.FirstOrDefault(c => c.Id.Equals(id));

        if (toDelete != null)
        {
            success = await knowledgeCollectionWebProvider.DeleteKnowledgeCollectionAsync(id);

            if (success)
            {
                // Removes the cached object found above.
                _ = KnowledgeCollections.Remove(toDelete);
                OnPropertyChanged(nameof(KnowledgeCollections));
                
                if (FilteredCollectionIds.Remove(id))
                {
                    OnPropertyChanged(nameof(FilteredCollectionIds));
                }

                NotificationHelper.RaiseInfo(KnowledgeCollectionNotificationCode.CollectionDeleted);
            }
            else
            {
                NotificationHelper.RaiseError(KnowledgeCollectionNotificationCode.CollectionDeletedFailed);
            }
        }

        return success;
    }

    /// <summary>
    /// Requests a thumbnail from the image service. HandleImageMessage applies GotThumbnail and
    /// FailedToGetThumbnail results to the cached item.
    /// </summary>
    public void RequestThumbnail(ISharePointKnowledgeItem? knowledgeItem)
    {
        if (knowledgeItem != null)
        {
            try
            {
                // Prevent dominating the GraphServiceClient when retrieving thumbnail for the active call's collection, which can have many images
                // for analysis and users may want to know immediately as it's updated (while in call, many images could be captured before any
                // given thumbnail is retrieved).
                var priority = !string.IsNullOrEmpty(_activeCallServerCallId) &&
                    (((knowledgeItem as ImageKnowledgeItem)?.ServerCallId == _activeCallServerCallId) ||
                    ((knowledgeItem as VideoRecordingKnowledgeItem)?.ServerCallId == _activeCallServerCallId));

                // Image and video items whose ServerCallId matches the active call are requested
                // with ignoreCache set; other items may be served from the cache. The shared token
                // is the one that a TokenRevoked AcsTokenMessage cancels.
                imageService.GetThumbnail(knowledgeItem.DriveId, knowledgeItem.Id, cancellationToken, ignoreCache: priority);
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Problem retrieving thumbnail for knowledge item: {Message}", exception.Message);
            }
        }
    }

    public void RequestFileInfo(ISharePointKnowledgeItem? knowledgeItem)
    {
        if (knowledgeItem != null)
        {
            // HandleContentManagementMessage applies GotFileInfo and FailedToGetFileInfo results
            // to the cached item.
            contentManagementService.RequestFileInfo(knowledgeItem.Id, knowledgeItem.DriveId);
        }
    }

    #region Managed Metadata

    public async Task<List<Models.KnowledgeCollection.ManagedMetadataCategory>?> GetManagedCategoriesForItemAsync(string id, string itemId)
    {
        return await knowledgeCollectionWebProvider.GetManagedCategoriesAsync(id, itemId);
    }

    public async Task<List<Models.KnowledgeCollection.ManagedMetadataTag>?> GetManagedTagsForItemAsync(string id, string itemId)
    {
        return await knowledgeCollectionWebProvider.GetManagedTagsAsync(id, itemId);
    }

    /// <summary>
    /// Shows an immediate adding or removing notice, then sends one category value change. Success
    /// and FileLocked responses get their own notifications, other response codes raise none, and a
    /// null response reports UpdateManagedMetadataCategoryFailed. Nothing happens when the item is
    /// not cached or no category value is given.
    /// </summary>
    public async Task UpdateManagedCategoryValuesForFileAsync(string id, string itemId, UpdateMetadataCategoryValuesArgs updateArgs)
    {
        KnowledgeCollection? collection = KnowledgeCollections.FirstOrDefault(c => c.Id.Equals(id));
        KnowledgeItem? item = collection?.SharePointItems?.Find(i => i.Id == itemId) as KnowledgeItem;

        if (item != null && updateArgs.AffectedCategoryValue != null)
        {
            // Show immediate feedback
            NotificationHelper.RaiseInfo(
                updateArgs.Adding ? KnowledgeCollectionNotificationCode.AddingNewCategoryValue : KnowledgeCollectionNotificationCode.RemovingExistingCategoryValue,
                new KCItemResult()
                {
                    CollectionId = id,
                    Item = item,
                    UpdateMetadataCategoryValuesArgs = updateArgs
                });

            UpdateManagedMetadataCategoryValuesResponse? response = await knowledgeCollectionWebProvider.UpdateManagedCategoryValuesAsync(id, itemId, updateArgs.AffectedCategoryValue, updateArgs.Adding);

            if (response != null)
            {
                switch (response.ResponseCode)
                {
                    case UpdateManagedMetadataResponseCode.Success:
                        NotificationHelper.RaiseInfo(
                            KnowledgeCollectionNotificationCode.ManagedMetadataCategoryUpdated,
                            new KCItemResult()
                            {
                                CollectionId = id,
                                Item = item,
                                ManagedMetadataCategory = response.Category
                            });

                        break;
                    case UpdateManagedMetadataResponseCode.FileLocked:
                        NotificationHelper.RaiseError(
                            KnowledgeCollectionNotificationCode.UpdateManagedMetadataCategoryFailedFileLocked,
                            response.ErrorMessage,
                            new KCItemResult()
                            {
                                CollectionId = id,
                                Item = item,
                                UpdateMetadataCategoryValuesArgs = updateArgs
                            });
                        break;
                    default:
                        break;
                }
            }
            else
            {
                NotificationHelper.RaiseError(
                    KnowledgeCollectionNotificationCode.UpdateManagedMetadataCategoryFailed,
                    new KCItemResult()
                    {
                        CollectionId = id,
                        Item = item,
                        UpdateMetadataCategoryValuesArgs = updateArgs
                    });
            }
        }
    }

    /// <summary>
    /// Same flow as the category update, for a single tag. Nothing happens when the item is not
    /// cached in a collection.
    /// </summary>
    public async Task UpdateManagedTagsForFileAsync(string id, string itemId, UpdateMetadataTagsArgs updateArgs)
    {
        KnowledgeCollection? collection = KnowledgeCollections.FirstOrDefault(c => c.Id.Equals(id));
        KnowledgeItem? item = collection?.SharePointItems?.Find(i => i.Id == itemId) as KnowledgeItem;

        if (item != null)
        {
            // Show immediate feedback
            NotificationHelper.RaiseInfo(
                updateArgs.Adding ? KnowledgeCollectionNotificationCode.AddingNewTag : KnowledgeCollectionNotificationCode.RemovingExistingTag,
                new KCItemResult()
                {
                    CollectionId = id,
                    Item = item,
                    UpdateMetadataTagsArgs = updateArgs
                });

            // The tag goes into either the add list or the remove list; for example, Adding true
            // gives tagsToAdd [tag] and an empty tagsToRemove.
            List<ManagedMetadataTag> tagsToAdd = updateArgs.Adding ? [updateArgs.AffectedTag] : [];
            List<ManagedMetadataTag> tagsToRemove = updateArgs.Adding ? [] : [updateArgs.AffectedTag];
            UpdateManagedMetadataTagsResponse? response = await knowledgeCollectionWebProvider.UpdateManagedTagsAsync(id, itemId, tagsToAdd, tagsToRemove);

            if (response != null)
            {
                switch (response.ResponseCode)
                {
                    case UpdateManagedMetadataResponseCode.Success:
                        NotificationHelper.RaiseInfo(
                            KnowledgeCollectionNotificationCode.ManagedMetadataTagsUpdated,
                            new KCItemResult()
                            {
                                CollectionId = id,
                                Item = item,
                                ManagedMetadataTags = response.Tags
                            });

                        break;
                    case UpdateManagedMetadataResponseCode.FileLocked:
                        NotificationHelper.RaiseError(
                            KnowledgeCollectionNotificationCode.UpdateManagedMetadataTagsFailedFileLocked,
                            response.ErrorMessage,
                            new KCItemResult()
                            {
                                CollectionId = id,
                                Item = item,
                                UpdateMetadataTagsArgs = updateArgs
                            });
                        break;
                    default:
                        break;
                }
            }
            else
            {
                NotificationHelper.RaiseError(
                    KnowledgeCollectionNotificationCode.UpdateManagedMetadataTagsFailed,
                    new KCItemResult()
                    {
                        CollectionId = id,
                        Item = item,
                        UpdateMetadataTagsArgs = updateArgs
                    });
            }
        }
    }

    public async Task<List<Models.KnowledgeCollection.ManagedMetadataCategory>?> SearchMetadataCategoryValuesAsync(string id,
                                                                                                                    string itemId,
                                                                                                                    string searchTerm,
                                                                                                                    List<string> categoryIds,
                                                                                                                    CancellationToken cancellationToken)
    {
        return await knowledgeCollectionWebProvider.SearchMetadataCategoriesAsync(id, itemId, searchTerm, categoryIds, cancellationToken);
    }

    public async Task<List<Models.KnowledgeCollection.ManagedMetadataTag>?> SearchMetadataTagsAsync(string id, string itemId, string searchTerm, CancellationToken cancellationToken)
    {
        return await knowledgeCollectionWebProvider.SearchMetadataTagsAsync(id, itemId, searchTerm, cancellationToken);
    }

    #endregion

    /// <summary>
    /// Resolves a download URL for the item and passes it to the browser download service. A blank
    /// drive id, an exception or an empty URL all end in ItemDownloadFailed.
    /// </summary>
    public async Task TriggerSharePointKnowledgeItemBrowserDownloadAsync(string? driveId)
    {
        var downloadUrl = string.Empty;

        if (!string.IsNullOrWhiteSpace(driveId))
        {
            try
            {
                // Falls back to an application token only when
                // UseOnlyDelegatedPermissionsForSharePointRead is present and false.
                var useOnlyDelegated = appConfigurationService.EffectiveSettings?.UseOnlyDelegatedPermissionsForSharePointRead?.EffectiveValue ?? true;
                downloadUrl = await graphDriveWebProvider.GetDownloadUrlFromDriveId(driveId, tryApplicationTokenOnFailure: !useOnlyDelegated);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Problem retrieving SharePoint knowledge item download URL.");
            }
        }

        if (!string.IsNullOrWhiteSpace(downloadUrl))
        {
            await browserDownloadService.TriggerBrowserDownloadAsync(downloadUrl);
        }
        else
        {
            NotificationHelper.RaiseError(KnowledgeCollectionNotificationCode.ItemDownloadFailed);
        }
    }

    public void NotifyShowEndOfCallNotes(string collectionId, string serverCallId)
    {
        // Tells listeners to show only the end-of-call notes for this collection and call.
        MessengerService.Send(new EndOfCallNotesMessage(EndOfCallNotesMessageType.ShowOnlyEndOfCallNotes, collectionId, serverCallId));
    }

    #region Private/Helper Methods

    /// <summary>
    /// Copies both managed categories and tags from the source item to the destination item in the
    /// same collection.
    /// </summary>
    private async Task CopyManagedMetadataAsync(string id, string destinationItemId, string sourceItemId)
    {
        await knowledgeCollectionWebProvider.CopyManagedMetadataAsync(id, destinationItemId, sourceItemId, includeCategories: true, includeTags: true);
    }

    private void HandleImageMessage(object? sender, ImageMessage message)
    {
        if (message.Type == ImageMessageType.GotThumbnail || message.Type == ImageMessageType.FailedToGetThumbnail)
        {
            // Applies the result to the first cached collection that holds a SharePoint item with
            // the message's item id.
            var collection = KnowledgeCollections.FirstOrDefault(c => c.SharePointItems.Find(i => i.Id == message.Item.Id) != null);

            if (collection != null)
            {
                var item = collection.SharePointItems.Find(i => i.Id == message.Item.Id);

                if (item != null)
                {
                    var thumbnailInfo = item.Thumbnail;
                    // GotThumbnail gives Available. A failure gives AccessDenied when the reason
                    // is AccessDenied, and NotFound otherwise.
                    thumbnailInfo.State = message.Type == ImageMessageType.GotThumbnail ?
                        KnowledgeItemThumbnailState.Available : message.Reason == ImageFailureReason.AccessDenied ? KnowledgeItemThumbnailState.AccessDenied : KnowledgeItemThumbnailState.NotFound;
                    item.Thumbnail.ThumbnailUrl = message.Item.Image;
                    item.CanReadFile = message.Type == ImageMessageType.GotThumbnail;
                    // && binds before ||, so write access is (read succeeded and the read used
                    // delegated access) or application-token writes are allowed. With application
                    // writes enabled, CanWriteFile is true even after a failed read.
                    item.CanWriteFile = item.CanReadFile && message.Item.ReadWithDelegatedAccess || CanWriteWithApplicationToken;
                    KnowledgeItemThumbnailUpdated?.Invoke(this, item);
                }
            }
        }
    }

    private void HandleAcsTokenMessage(object? sender, AcsTokenMessage message)
    {
        // if we are connected to a service, then create a new CancellationTokenSource, else cancel the existing one.
        if (message.Type == AcsTokenMessageType.TokenAvailable && CancellationRequested)
        {
            // A TokenAvailable message while the current source is still live changes nothing. The
            // source and its token are replaced together, so RequestThumbnail always gets the
            // token of the current source.
            cancellationTokenSource.Dispose();
            cancellationTokenSource = new CancellationTokenSource();
            cancellationToken = cancellationTokenSource.Token;
        }
        else if (message.Type == AcsTokenMessageType.TokenRevoked && !CancellationRequested)
        {
            // A second revoke while the source is already cancelled changes nothing.
            cancellationTokenSource.Cancel();
        }
    }

    /// <summary>
    /// Adds a finished remote capture to the active call's collection as an image item, then loads
    /// that image with the cache bypassed.
    /// </summary>
    private async void HandleRemoteCaptureMessage(object? sender, RemoteCaptureMessage message)
    {
        KnowledgeCollectionContext? activeCallContext = callService.ActiveCallInfo?.Context as KnowledgeCollectionContext;

        if (message.Type == RemoteCaptureMessageType.Complete && !string.IsNullOrWhiteSpace(message.DriveId))
        {
            // UploadImage notification not sent to the web browser so it's necessary to call AddItemToCollection in desktop instead of within contentManagementService for remote captures.
            // Only add the image and continue with thumbnail flow if we are in the same call's collection
            if (!string.IsNullOrWhiteSpace(activeCallContext?.CollectionId))
            {
                var serverCallId = await GetServerCallIdAsync();

                // AddItemToCollection returns null when nothing was added, and the cast gives null
                // for a non-image result; in both cases no image load follows.
                var imageItem = await AddItemToCollection(activeCallContext.CollectionId, new ImageKnowledgeItem()
                {
                    AuthorId = authService.User?.UserId ?? string.Empty,
                    Author = authService.User?.Name ?? Strings.Unknown,
                    ItemType = KnowledgeItemType.Image,
                    Url = message.ImageUrl ?? string.Empty,
                    Name = message.FileName,
                    DisplayName = message.FileName,
                    Location = message.Location,
                    DriveId = message.DriveId,
                    ServerCallId = serverCallId ?? string.Empty,
                    Analysis = message.Analysis
                }) as ImageKnowledgeItem;

                if (imageItem != null)
                {
                    imageService.GetImage(imageItem.DriveId, imageItem.Id, string.Empty, ignoreCache: true);
                }
            }
        }
    }

    /// <summary>
    /// Turns content management results into cache and server changes. Uploaded images, videos and
    /// files become new items; deletes and renames change existing items; file-info results update
    /// access flags; and errors become notifications. The clean-up at the end runs for every
    /// message type that carries an ItemReference.
    /// </summary>
    private async void HandleContentManagementMessage(object? sender, ContentManagementMessage message)
    {
        KnowledgeCollectionContext? context = message.Context as KnowledgeCollectionContext;

        if (message.Type == ContentManagementMessageType.ItemUploaded && message.ItemType == ContentManagementItemType.Image && message.DriveItem != null)
        {
            if (!string.IsNullOrEmpty(context?.CollectionId) && string.IsNullOrWhiteSpace(context.RemoteCaptureUuid))
            {
                // Remote captures get added to the service independently by the upload message and created event/service message, so skip context
                // local uploads with remote captures due to asynchronicity of those two events in the service (sometimes completed locally, sometimes not).
                // Add it to the collection, else the service will individually
                var item = message.DriveItem;

                // DriveId holds a JSON-serialized DriveIdentifier with the drive item's id and its
                // parent drive id. Every uploaded item type below uses the same encoding.
                ImageKnowledgeItem imageItem = new()
                {
                    AuthorId = authService.User?.UserId ?? string.Empty,
                    Author = authService.User?.Name ?? Strings.Unknown,
                    ItemType = KnowledgeItemType.Image,
                    Url = item.WebUrl ?? string.Empty,
                    Name = item.Name ?? Strings.Unknown,
                    DisplayName = item.Name ?? Strings.Unknown,
                    Location = message.Location ?? new(),
                    DriveId = JsonConvert.SerializeObject(new DriveIdentifier()
                    {
                        ItemId = item.Id ?? string.Empty,
                        DriveId = item.ParentReference?.DriveId ?? string.Empty
                    }),
                    ServerCallId = context.ServerCallId ?? string.Empty,
                    Analysis = message.CVAnalysis
                };

                // Passing SourceItemId makes AddItemToCollection copy managed metadata from that
                // item to the new one.
                var addedItem = await AddItemToCollection(context.CollectionId, imageItem, context.SourceItemId);

                // Don't try to clear cache for local file URIs.
                if (addedItem != null && !string.IsNullOrWhiteSpace(message.ItemReference))
                {
                    // Might be a local file URI instead of an image Id
                    var isImageId = Guid.TryParse(message.ItemReference, out _);
                    // A reference that parses as a GUID is looked up in the image cache and
                    // converted to a data URL, while any other reference, such as a file URI, is
                    // used as it is. A GUID with no cached bytes gives null, and nothing is
                    // cached.
                    string? imageData = message.ItemReference;

                    if (isImageId)
                    {
                        byte[]? imageBytes = await imageCacheService.GetImageBytesAsync(message.ItemReference);
                        imageData = imageBytes != null ? Helpers.ImageByteArrayToDataUrl(imageBytes) : null;
                    }

                    if (imageData != null) // E.g., file uri with an image identifier but nothing in the web data URL cache
                    {
                        // On native for attached images, need to explicitly map the image item ID to the attachment Data URL for images that don't result in an auto capture upload, like a file picked and uploaded by client.
                        imageService.CacheImage(imageData, addedItem.Id);
                    }

                    if (imageItem.Analysis != null)
                    {
                        // The message carries the new image item together with the original
                        // ItemReference.
                        MessengerService.Send(new CVAnalysisMessage(CVAnalysisMessageType.ImageItemCreated, imageItem.Analysis, imageItem, message.ItemReference));
                    }
                }
            }
        }
        else if (message.Type == ContentManagementMessageType.ItemUploaded && message.ItemType == ContentManagementItemType.VideoRecording && message.DriveItem != null)
        {
            if (!string.IsNullOrWhiteSpace(context?.CollectionId))
            {
                var item = message.DriveItem;
                // RecordingId comes from the context ItemId set in
                // UploadVideoRecordingForCollection.
                VideoRecordingKnowledgeItem videoItem = new()
                {
                    AuthorId = authService.User?.UserId ?? string.Empty,
                    Author = authService.User?.Name ?? Strings.Unknown,
                    ItemType = KnowledgeItemType.VideoRecording,
                    Url = item.WebUrl ?? string.Empty,
                    Name = item.Name ?? Strings.Unknown,
                    DisplayName = item.Name ?? Strings.Unknown,
                    DriveId = JsonConvert.SerializeObject(new DriveIdentifier()
                    {
                        ItemId = item.Id ?? string.Empty,
                        DriveId = item.ParentReference?.DriveId ?? string.Empty
                    }),
                    ServerCallId = context.ServerCallId ?? string.Empty,
                    RecordingId = context.ItemId ?? string.Empty
                };

                await AddItemToCollection(context.CollectionId, videoItem);
            }
        }
        else if (message.Type == ContentManagementMessageType.ItemUploaded && message.ItemType == ContentManagementItemType.File && message.DriveItem != null)
        {
            if (!string.IsNullOrWhiteSpace(context?.CollectionId))
            {
                var item = message.DriveItem;

                // File uploads with a 'video/' content type become video items without a server
                // call id or recording id. All others become file items that keep their content
                // type.
                if (context.ContentType?.StartsWith("video/") ?? false)
                {
                    VideoRecordingKnowledgeItem videoItem = new()
                    {
                        AuthorId = authService.User?.UserId ?? string.Empty,
                        Author = authService.User?.Name ?? Strings.Unknown,
                        ItemType = KnowledgeItemType.VideoRecording,
                        Url = item.WebUrl ?? string.Empty,
                        Name = item.Name ?? Strings.Unknown,
                        DisplayName = item.Name ?? Strings.Unknown,
                        DriveId = JsonConvert.SerializeObject(new DriveIdentifier()
                        {
                            ItemId = item.Id ?? string.Empty,
                            DriveId = item.ParentReference?.DriveId ?? string.Empty
                        })
                    };

                    await AddItemToCollection(context.CollectionId, videoItem);
                }
                else
                {
                    FileKnowledgeItem fileItem = new()
                    {
                        AuthorId = authService.User?.UserId ?? string.Empty,
                        Author = authService.User?.Name ?? Strings.Unknown,
                        ItemType = KnowledgeItemType.File,
                        Url = item.WebUrl ?? string.Empty,
                        Name = item.Name ?? Strings.Unknown,
                        DisplayName = item.Name ?? Strings.Unknown,
                        DriveId = JsonConvert.SerializeObject(new DriveIdentifier()
                        {
                            ItemId = item.Id ?? string.Empty,
                            DriveId = item.ParentReference?.DriveId ?? string.Empty
                        }),
                        ContentType = context.ContentType ?? string.Empty
                    };

                    await AddItemToCollection(context.CollectionId, fileItem);
                }
            }
        }
        else if (message.Type == ContentManagementMessageType.ErrorUploadingItem)
        {
            // KCItemResult maps the upload error reason to a result code. Item types other than
            // image, video and file are reported as None.
            KCItemResult itemResult = new()
            {
                CollectionId = context?.CollectionId,
                ItemType = message.ItemType switch
                {
                    ContentManagementItemType.Image => KnowledgeItemType.Image,
                    ContentManagementItemType.VideoRecording => KnowledgeItemType.VideoRecording,
                    ContentManagementItemType.File => KnowledgeItemType.File,
                    _ => KnowledgeItemType.None
                },
                FileName = message.FileName,
                Result = KCItemResult.ResultCodeForUploadResult(message.UploadErrorReason),
            };
            NotificationHelper.RaiseError(KnowledgeCollectionNotificationCode.ItemUploadFailed, itemResult);
        }
        else if (message.Type == ContentManagementMessageType.ItemDeleted && context != null)
        {
            // Remove it from the collection
            if (!string.IsNullOrWhiteSpace(context.CollectionId) && !string.IsNullOrWhiteSpace(context.ItemId))
            {
                // Removes the item on the server first, then from the cache.
                await DeleteItemFromCollection(context.CollectionId, context.ItemId);
            }
        }
        else if (message.Type == ContentManagementMessageType.ErrorDeletingItem)
        {
            KCItemResult itemResult = new()
            {
                CollectionId = context?.CollectionId,
                ItemType = context?.ItemType ?? KnowledgeItemType.None,
                Result = KCItemResult.ResultCodeForDeleteResult(message.DeleteResult),
            };
            NotificationHelper.RaiseError(KnowledgeCollectionNotificationCode.ItemDeleteFailed, itemResult);
        }
        else if (message.Type == ContentManagementMessageType.ItemRenamed && message.DriveItem != null &&
            context != null && !string.IsNullOrEmpty(context.CollectionId) && !string.IsNullOrEmpty(context.ItemId))
        {
            // Update it in the collection (Note: Don't need to update it in the cache because it uses a reference.)
            // Generate a item and then update
            var driveItem = message.DriveItem;
            KnowledgeItem? updatedItem = null;

            // Only images and files produce an update; renames of other item types are ignored.
            // The partial item carries just the id, URL and names, and the server's response
            // replaces the cached item.
            if (context.ItemType == KnowledgeItemType.Image)
            {
                updatedItem = new ImageKnowledgeItem()
                {
                    Id = context.ItemId,
                    ItemType = KnowledgeItemType.Image,
                    Url = driveItem.WebUrl ?? string.Empty,
                    Name = driveItem.Name ?? Strings.Unknown,
                    DisplayName = driveItem.Name ?? Strings.Unknown,
                };
            }
            else if (context.ItemType == KnowledgeItemType.File)
            {
                updatedItem = new FileKnowledgeItem()
                {
                    Id = context.ItemId,
                    ItemType = KnowledgeItemType.File,
                    Url = driveItem.WebUrl ?? string.Empty,
                    Name = driveItem.Name ?? Strings.Unknown,
                    DisplayName = driveItem.Name ?? Strings.Unknown,
                };
            };

            if (updatedItem != null)
            {
                await UpdateItemInCollection(context.CollectionId, updatedItem);
            }
        }
        else if (message.Type == ContentManagementMessageType.ErrorRenamingItem && context != null)
        {
            // A Conflict result is reported as ItemUpdateConflict and everything else as
            // ItemUpdateFailed, with the context's item type.
            NotificationHelper.RaiseError(message.UpdateResult == GraphUpdateResultCode.Conflict ? KnowledgeCollectionNotificationCode.ItemUpdateConflict : KnowledgeCollectionNotificationCode.ItemUpdateFailed, context.ItemType);
        }
        else if (message.Type == ContentManagementMessageType.GotFileInfo || message.Type == ContentManagementMessageType.FailedToGetFileInfo)
        {
            if (message.Info != null)
            {
                KnowledgeCollection? collection = KnowledgeCollections.FirstOrDefault(c => c.SharePointItems.Find(i => i.Id == message.Info.Id) != null);

                if (collection != null)
                {
                    var item = collection.SharePointItems.Find(i => i.Id == message.Info.Id);

                    if (item != null)
                    {
                        item.FileSize = message.Info.FileSize;
                        item.CanReadFile = message.Type == ContentManagementMessageType.GotFileInfo;
                        // Same precedence as in HandleImageMessage: (read succeeded and the read
                        // used delegated access) or application-token writes are allowed.
                        item.CanWriteFile = item.CanReadFile && message.Info.ReadWithDelegatedAccess || CanWriteWithApplicationToken;
                        KnowledgeItemFileInfoUpdated?.Invoke(this, item);
                    }
                }
            }
        }

        // Clean-up
        if (!string.IsNullOrWhiteSpace(message.ItemReference))
        {
            // Releases the local image reference or video object URL after an upload, an error or
            // any other message with an ItemReference. Other item types need no clean-up here.
            if (message.ItemType == ContentManagementItemType.Image)
            {
                await imageCacheService.ClearImageReferenceAsync(message.ItemReference);
            }
            else if (message.ItemType == ContentManagementItemType.VideoRecording)
            {
                await objectUrlCacheService.RemoveObjectUrlAsync(message.ItemReference);
            }
        }
    }

    private void HandleReportGenerationMessage(object? sender, ReportGenerationMessage message)
    {
        // Clears ReportInProgress on any finished or error message.
        if (message.Type == ReportGenerationMessageType.ReportFinished || message.Type == ReportGenerationMessageType.ReportError)
        {
            ReportInProgress = false;
        }
    }

    /// <summary>
    /// Called with the shared last-updated time. GetKnowledgeCollectionAsync first fetches and
    /// caches the server copy; if that copy is still older than the shared time, the collection is
    /// fetched once more and merged.
    /// </summary>
    private async Task UpdateActiveCollectionAsync(DateTime lastUpdated)
    {
        if (!string.IsNullOrEmpty(ActiveCallCollectionId))
        {
            KnowledgeCollection? existingCollection = await GetKnowledgeCollectionAsync(ActiveCallCollectionId);

            // For example, a server copy last updated at T with a shared time of T plus 3 seconds
            // triggers the second fetch. An equal or newer LastUpdated skips it.
            if (existingCollection != null && existingCollection.LastUpdated < lastUpdated)
            {
                KnowledgeCollection? updatedCollection = await knowledgeCollectionWebProvider.GetKnowledgeCollectionAsync(ActiveCallCollectionId);

                if (updatedCollection != null)
                {
                    AddOrUpdateCollections([updatedCollection]);
                }
            }
        }
        else
        {
            logger.LogError("UpdateActiveCollectionAsync: No collection for the active call.");
        }
    }

    /// <summary>
    /// Adds an item to a cached open collection on the server, then to the local copy, and returns
    /// the server's item. Nothing is sent, and null is returned without a notification, when the
    /// collection is not cached or is closed, the item's Id is empty, or an item with that Id is
    /// already present.
    /// </summary>
    private async Task<KnowledgeItem?> AddItemToCollection(string id, KnowledgeItem knowledgeItem, string? copyMetadataFromItemId = null)
    {
        KCItemResult addItemResult = new()
        {
            ItemType = knowledgeItem.ItemType,
            ItemReferenceId = knowledgeItem.ReferenceId,
            CollectionId = id
        };

        // Check for the collection in the cache
        KnowledgeCollection? collection = KnowledgeCollections.FirstOrDefault(c => c.Id.Equals(id));

        // Query Server to see if the collection is open and item doesn't exist in collection in field
        if (collection != null && collection.State == KnowledgeCollectionState.Open &&
            !string.IsNullOrEmpty(knowledgeItem.Id) && !collection.Items.Exists(i => i.Id == knowledgeItem.Id))
        {
            var apiResult = await knowledgeCollectionWebProvider.CreateKnowledgeCollectionItemAsync(collection.Id, knowledgeItem);

            if (apiResult.ResultObj != null)
            {
                // The metadata copy runs before the local add and the notifications.
                if (!string.IsNullOrEmpty(copyMetadataFromItemId))
                {
                    await CopyManagedMetadataAsync(id, apiResult.ResultObj.Id, copyMetadataFromItemId);
                }

                addItemResult.Item = apiResult.ResultObj;
                collection.Items.Add(addItemResult.Item);
                // LastUpdated becomes the new item's CreatedDateTime, and that value is what gets
                // pushed to the shared container below.
                collection.LastUpdated = addItemResult.Item.CreatedDateTime;

                OnPropertyChanged(nameof(KnowledgeCollections));
                addItemResult.Result = KCItemResultCode.Success;
                NotificationHelper.RaiseInfo(KnowledgeCollectionNotificationCode.AddedToCollection, addItemResult);

                // Update the activeCollection KC Last Updated so call participants are notified of updates
                if (!string.IsNullOrEmpty(ActiveCallCollectionId) && collection.Id == ActiveCallCollectionId && _callSharedMapContainer != null)
                {
                    await _callSharedMapContainer.SetCollectionUpdatedTimeAsync(collection.LastUpdated);
                }
            }
            else
            {
                // Conflict means the item already exists and is reported as AlreadyExists. The
                // collection that holds it is looked up by reference id, and its id, or null if
                // none is found, replaces CollectionId in the failure notice.
                addItemResult.Result = apiResult.StatusCode == System.Net.HttpStatusCode.Conflict ? KCItemResultCode.AlreadyExists : KCItemResultCode.GenericError;
                KnowledgeCollection? collectionWithItem = await GetKnowledgeCollectionForItem(knowledgeItem.ItemType, knowledgeItem.ReferenceId);
                addItemResult.CollectionId = collectionWithItem?.Id;
                NotificationHelper.RaiseError(KnowledgeCollectionNotificationCode.AddToCollectionFailed, addItemResult);
            }
        }

        return addItemResult.Item;
    }

    /// <summary>
    /// Updates the item on the server, then swaps it in the cache; success and failure each raise a
    /// notification. An uncached collection id does nothing.
    /// </summary>
    private async Task UpdateItemInCollection(string collectionId, KnowledgeItem knowledgeItem)
    {
        KnowledgeCollection? collection = KnowledgeCollections.FirstOrDefault(c => c.Id == collectionId);

        // Read-only is enforced at a higher level
        if (collection != null)
        {
            KCItemResult itemResult = new()
            {
                ItemType = knowledgeItem.ItemType,
                ItemReferenceId = knowledgeItem.ReferenceId,
                CollectionId = collectionId
            };
            KCApiResult<KnowledgeItem> apiResult = await knowledgeCollectionWebProvider.UpdateItemInCollection(collectionId, knowledgeItem);

            if (apiResult.ResultObj != null)
            {
                KnowledgeItem updatedItem = apiResult.ResultObj;
                UpdateItemInCollection(collection, updatedItem);
                itemResult.Item = updatedItem;
                itemResult.Result = KCItemResultCode.Success;
                NotificationHelper.RaiseInfo(KnowledgeCollectionNotificationCode.ItemUpdated, itemResult);
            }
            else
            {
                itemResult.Result = KCItemResultCode.GenericError;
                NotificationHelper.RaiseError(KnowledgeCollectionNotificationCode.ItemUpdateFailed, itemResult);
            }
        }
    }

    /// <summary>
    /// Replaces the item that has the same id, then sorts by CreatedDateTime ascending. For
    /// example, items created at 1, 3 and 5, with the 3 replaced: removing gives 1, 5, adding gives
    /// 1, 5, 3, and sorting gives 1, 3, 5.
    /// </summary>
    private void UpdateItemInCollection(KnowledgeCollection collection, KnowledgeItem updated)
    {
        _ = collection.Items.RemoveAll(item => item.Id == updated.Id);
        collection.Items.Add(updated);
        collection.Items.Sort((item1, item2) => item1.CreatedDateTime.CompareTo(item2.CreatedDateTime));
        OnPropertyChanged(nameof(KnowledgeCollections));
    }

    /// <summary>
    /// Removes an item on the server, then locally. A missing collection, a missing item or a
    /// server failure each raise DeleteFromCollectionFailed as an info notice and leave the cache
    /// unchanged.
    /// </summary>
    private async Task DeleteItemFromCollection(string collectionId, string itemId)
    {
        var localDeleteSuccess = false;
        KnowledgeCollection? collection = KnowledgeCollections.FirstOrDefault(c => c.Id == collectionId);

        if (collection != null)
        {
            KnowledgeItem? item = collection.Items.Find(i => i.Id == itemId);

            if (item != null)
            {
                // Don't show a success action if this fails; handled below
                if (await knowledgeCollectionWebProvider.DeleteItemFromCollection(collectionId, itemId))
                {
                    localDeleteSuccess = DeleteItemFromCollection(collection, item);
                }
            }
        }

        if (!localDeleteSuccess)
        {
            NotificationHelper.RaiseInfo(KnowledgeCollectionNotificationCode.DeleteFromCollectionFailed);
        }
    }

    private bool DeleteItemFromCollection(KnowledgeCollection collection, KnowledgeItem item)
    {
        // IndexOf uses the item's Equals. The method returns false when the item is no longer in
        // the list.
        var index = collection.Items.IndexOf(item);
        if (index >= 0)
        {
            collection.Items.RemoveAt(index);
            NotificationHelper.RaiseInfo(KnowledgeCollectionNotificationCode.DeleteFromCollection);
            OnPropertyChanged(nameof(KnowledgeCollections));
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Builds the author name, the full month name, the two-digit day and the year, then the
    /// 12-hour local time with seconds and the AM/PM designator.
    /// </summary>
    private string GenerateKnowledgeCollectionDefaultName()
    {
        string author = authService.User?.Name ?? Strings.Unknown;
        // UtcNow.ToLocalTime gives the same local time as DateTime.Now.
        return $"{author} - {DateTime.UtcNow.ToLocalTime():MMMM dd, yyyy - h:mm:ss tt}";
    }

    /// <summary>
    /// Creates a collection with a client-generated GUID id, Open state and the signed-in user as
    /// author. Without a user id it returns an Unauthorized result and makes no request. On success
    /// the server copy is cached, and success notices are left to the caller.
    /// </summary>
    private async Task<KCApiResult<KnowledgeCollection>> CreateNewKnowledgeCollection(string name, KnowledgeIntegration? knowledgeIntegration, List<KnowledgeItem>? knowledgeItems = null)
    {
        if (authService.User?.UserId == null)
        {
            Console.WriteLine("AuthService is null. Unable to retrieve user information.");
            return new KCApiResult<KnowledgeCollection>() { StatusCode = System.Net.HttpStatusCode.Unauthorized };
        }

        KCApiResult<KnowledgeCollection> result = await knowledgeCollectionWebProvider.CreateKnowledgeCollectionAsync(new KnowledgeCollection()
        {
            Id = Guid.NewGuid().ToString(),
            State = KnowledgeCollectionState.Open,
            Author = authService.User.Name ?? Strings.Unknown,
            AuthorId = authService.User.UserId,
            Name = name,
            Integration = knowledgeIntegration,
            Items = knowledgeItems ?? []
        });

        // UI Handles success toast messages
        if (result.ResultObj != null)
        {
            AddOrUpdateCollections([result.ResultObj]);
            OnPropertyChanged(nameof(KnowledgeCollections));
        }
        else
        {
            Console.WriteLine("CollectionService::CreateNewKnowledgeCollection: Something went wrong from the server when starting a collection");
        }

        return result;
    }

    private KnowledgeCollection? GetCachedKnowledgeCollection(Func<KnowledgeCollection, bool> predicate)
    {
        // Cache-only lookup that returns the first match in the cache's enumeration order.
        return KnowledgeCollections.FirstOrDefault(predicate);
    }

    #endregion
}
