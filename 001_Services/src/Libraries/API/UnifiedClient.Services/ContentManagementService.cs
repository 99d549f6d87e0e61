namespace Selrodex.UnifiedClient.Services
{
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.IO;
  using System.Runtime.CompilerServices;
  using System.Threading;
  using System.Threading.Tasks;
  using Microsoft.Extensions.Logging;

  using Cimpress.DataUri;
  using CommunityToolkit.Mvvm.ComponentModel;
  using CommunityToolkit.Mvvm.Messaging;

  using Selrodex.UnifiedClient.PlatformInterfaces;
  using Selrodex.UnifiedClient.Services.Messages;
  using Selrodex.UnifiedClient.Services.Models.AI.ComputerVision;
  using Selrodex.UnifiedClient.Services.Models.Graph;
  using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
  using Selrodex.UnifiedClient.Services.Services.AI;
  using Selrodex.UnifiedClient.Services.Services.Graph;
  using Selrodex.UnifiedClient.Services.MediaRecorder;
  using global::Microsoft.Graph;

  /// <summary>
  /// Handles content management.
  /// </summary>
  public partial class ContentManagementService : ServiceBase, IContentManagementService
  {
    /// <summary>
    /// Instance of a <see cref="IGraphDriveWebProvider"/>.
    /// </summary>
    private readonly IGraphDriveWebProvider _graphDriveWebProvider;

    /// <summary>
    /// Instance of a <see cref="IImageCacheService"/>.
    /// </summary>
    private readonly IImageCacheService _imageCacheService;

    /// <summary>
    /// Instance of a <see cref="IComputerVisionService"/>.
    /// </summary>
    private readonly IComputerVisionService _computerVisionService;

    /// <summary>
    /// Instance of a <see cref="IAppConfigurationService"/>.
    /// </summary>
    private readonly IAppConfigurationService _appConfigurationService;

    /// <summary>
    /// Instance of a <see cref="IRecordingBlobObjectStoreService"/>.
    /// </summary>
    private readonly IRecordingBlobObjectStoreService _recordingBlobObjectStoreService;

    /// <summary>
    /// Instance of a <see cref="ILogger"/>.
    /// </summary>
    private readonly ILogger _logger;

    /// <summary>
    /// Stores upload requests while they are being processed.
    /// </summary>
    private readonly ConcurrentQueue<UploadRequestQueueItem> _uploadRequests = new ();

    /// <summary>
    /// Cache of the information for files that are in the SharePoint Document Library.
    /// </summary>
    private readonly FileInfoCacheItemList _fileInfoCache = new ();

    /// <summary>
    /// Queued requests for file information about knowledge items in the Document Library.
    /// </summary>
    private readonly ConcurrentQueue<FileInfoRequest> _fileInfoRequests = new ();

    /// <summary>
    /// Lock object to keep the cache threadsafe.
    /// </summary>
    private readonly object _cacheLock = new object();

    /// <summary>
    /// Determines if an upload is in progress.
    /// </summary>
    private bool _uploadInProgress;

    /// <summary>
    /// Determines if information about knowledge library items is being requested.
    /// </summary>
    private bool _processingFileInfoRequests;

    /// <summary>
    /// Total number of uploads currently queued or in progress.
    /// </summary>
    [ObservableProperty]
    private int _totalUploads;

    /// <summary>
    /// Event raised when upload progress is made.
    /// </summary>
    public event EventHandler<UploadFileProgress> UploadProgress;

    /// <summary>
    /// Initializes a new instance of the <see cref="ContentManagementService"/> class.
    /// </summary>
    /// <param name="baseServices">Instance of a <see cref="IBaseServices"/>.</param>
    /// <param name="graphDriveWebProvider">Instance of <see cref="IGraphDriveWebProvider"/>.</param>
    /// <param name="imageCacheService">Instance of <see cref="IImageCacheService"/>.</param>
    /// <param name="computerVisionService">Instance of a <see cref="IComputerVisionService"/>.</param>
    /// <param name="appConfigurationService">Instance of a <see cref="IAppConfigurationService"/>.</param>
    /// <param name="recordingBlobObjectStoreService">Instance of a <see cref="IRecordingBlobObjectStoreService"/>.</param>
    /// <param name="logger">Instance of a <see cref="ILogger"/>.</param>
    public ContentManagementService(
      IBaseServices baseServices,
      IGraphDriveWebProvider graphDriveWebProvider,
      IImageCacheService imageCacheService,
      IComputerVisionService computerVisionService,
      IAppConfigurationService appConfigurationService,
      IRecordingBlobObjectStoreService recordingBlobObjectStoreService,
      ILogger<ContentManagementService> logger)
      : base(baseServices)
    {
      this._graphDriveWebProvider = graphDriveWebProvider;
      this._imageCacheService = imageCacheService;
      this._computerVisionService = computerVisionService;
      this._appConfigurationService = appConfigurationService;
      this._recordingBlobObjectStoreService = recordingBlobObjectStoreService;
      this._logger = logger;
    }

    /// <summary>
    /// Gets or sets the <see cref="CancellationTokenSource"/>.
    /// </summary>
    public CancellationTokenSource CancellationTokenSource { get; set; } = new CancellationTokenSource();

    /// <summary>
    /// Uploads an image asynchronously.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    /// <param name="imageReferenceOrUrl">Either a unique Guid or a data URI.</param>
    /// <param name="path">Folder on the cloud storage service where the image is stored on.</param>
    /// <param name="blobUrl">The blob URL used to upload the file to Azure Blob storage.</param>
    /// <param name="context">The knowledge collection context.</param>
    /// <param name="analysis">The analysis to use instead of requesting it.</param>
    /// <param name="location">Location where the upload was captured.</param>
    /// <param name="uploadSession">Upload session for resuming an upload.</param>
    public async Task UploadImageAsync(string fileName, string imageReferenceOrUrl, string path = "Images", string blobUrl = "", object context = null, CVAnalysis analysis = null, GeoCoordinate location = null, GraphUploadSession uploadSession = null)
    {
      bool addedUpload = false;

      try
      {
        bool isImageReference = Guid.TryParse(imageReferenceOrUrl, out var imageReferenceGuid);

        var imageBytes = await this.GetImageBytes(imageReferenceOrUrl, isImageReference);

        if (imageBytes.Length > 0 && analysis == null)
        {
          if (this._appConfigurationService.EffectiveSettings?.AutoTagImages?.EffectiveValue ?? false)
          {
            analysis = await this._computerVisionService.AnalyseImageDataAsync(imageBytes, default, false);
          }
        }

        if (imageBytes.Length > 0)
        {
          var uploadId = isImageReference ? imageReferenceGuid : Guid.NewGuid();

          this._uploadRequests.Enqueue(new UploadRequestQueueItem
          {
            Type = ContentManagementItemType.Image,
            UploadSession = uploadSession,
            UploadId = uploadId,
            BlobUrl = blobUrl,
            ItemBytes = imageBytes,
            FileName = fileName,
            Path = path,
            ImageReferenceOrUrl = imageReferenceOrUrl,
            IsImageReference = isImageReference,
            Context = context,
            Position = this.TotalUploads + 1,
            Analysis = analysis,
            Location = location,
          });

          this.TotalUploads++;
          addedUpload = true;

          if (!this._uploadInProgress)
          {
            this._uploadInProgress = true;

            await this.ProcessNextUploadRequest();
          }
        }
        else
        {
          this.MessengerService.Send(new ContentManagementMessage(ContentManagementMessageType.ErrorUploadingItem, ContentManagementItemType.Image, null, imageReferenceOrUrl, context, null, null, fileName, "", GraphUploadResultCode.UnknownError, GraphUpdateResultCode.UnknownError, GraphDeleteResultCode.UnknownError, null));
        }
      }
      catch (Exception exc)
      {
        this._logger.LogError(exc, "Problem uploading image: {Message}", exc.Message);
        this.MessengerService.Send(new ContentManagementMessage(ContentManagementMessageType.ErrorUploadingItem, ContentManagementItemType.Image, null, imageReferenceOrUrl, context, null, null, fileName, "", GraphUploadResultCode.UnknownError, GraphUpdateResultCode.UnknownError, GraphDeleteResultCode.UnknownError, null));

        if (addedUpload)
        {
          this.TotalUploads--;
        }
      }
    }

    /// <summary>
    /// Uploads a video recording asynchronously.
    /// </summary>
    /// <param name="fileName">Name of the file to upload.</param>
    /// <param name="path">Path for the file to upload to.</param>
    /// <param name="context">The knowledge collection associated with the file.</param>
    /// <param name="uploadSession">Upload session for resuming an upload.</param>
    public async Task UploadVideoAsync(string fileName, string path, object context, GraphUploadSession uploadSession = null)
    {
      bool addedUpload = false;
      try
      {
        var videoRecordingId = (context as KnowledgeCollectionContext)?.ItemId ?? string.Empty;
        if (!string.IsNullOrWhiteSpace(videoRecordingId))
        {

          this._uploadRequests.Enqueue(new UploadRequestQueueItem
          {
            Type = ContentManagementItemType.VideoRecording,
            UploadSession = uploadSession,
            UploadId = Guid.NewGuid(),
            FileName = fileName,
            Path = path,
            Context = context,
            Position = this.TotalUploads + 1,
            VideoRecordingId = videoRecordingId
          });

          this.TotalUploads++;
          addedUpload = true;
          if (!this._uploadInProgress)
          {
            this._uploadInProgress = true;

            await this.ProcessNextUploadRequest();
          }
        }
        else
        {
          this._logger.LogError("Error uploading video.");
          this.MessengerService.Send(new ContentManagementMessage(ContentManagementMessageType.ErrorUploadingItem, ContentManagementItemType.VideoRecording, null, string.Empty, context, null, null, fileName, "", GraphUploadResultCode.UnknownError, GraphUpdateResultCode.UnknownError, GraphDeleteResultCode.UnknownError, null));
        }
      }
      catch (Exception exc)
      {
        this._logger.LogError(exc, "Exception in {Name}", nameof(this.UploadVideoAsync));
        this.MessengerService.Send(new ContentManagementMessage(ContentManagementMessageType.ErrorUploadingItem, ContentManagementItemType.VideoRecording, null, string.Empty, context, null, null, fileName, "", GraphUploadResultCode.UnknownError, GraphUpdateResultCode.UnknownError, GraphDeleteResultCode.UnknownError, null));

        if (addedUpload)
        {
          this.TotalUploads--;
        }
      }
    }

    /// <summary>
    /// Uploads a file asynchronously.
    /// </summary>
    /// <param name="fileContent">Byte array of the file to be uploaded.</param>
    /// <param name="fileStream">Stream containing the file to be uploaded.</param>
    /// <param name="fileName">Name of the file to be uploaded.</param>
    /// <param name="path">Path for where the file will be uploaded to.</param>
    /// <param name="context">Any context associated with the file.</param>
    /// <param name="uploadSession">Upload session for resuming an upload.</param>
    public async Task UploadFileAsync(byte[] fileContent, Stream fileStream, string fileName, string path, object context = null, GraphUploadSession uploadSession = null)
    {
      bool addedUpload = false;

      try
      {
        this._uploadRequests.Enqueue(new UploadRequestQueueItem
        {
          Type = ContentManagementItemType.File,
          UploadSession = uploadSession,
          UploadId = Guid.NewGuid(),
          FileName = fileName,
          Path = path,
          Context = context,
          Position = this.TotalUploads + 1,
          ItemBytes = fileContent,
          ItemStream = fileStream,
        });

        this.TotalUploads++;
        addedUpload = true;

        if (!this._uploadInProgress)
        {
          this._uploadInProgress = true;

          await this.ProcessNextUploadRequest();
        }
      }
      catch (Exception exc)
      {
        this._logger.LogError(exc, "Exception in {Name}", nameof(this.UploadFileAsync));
        this.MessengerService.Send(new ContentManagementMessage(ContentManagementMessageType.ErrorUploadingItem, ContentManagementItemType.File, null, string.Empty, null, null, null, fileName, "", GraphUploadResultCode.UnknownError, GraphUpdateResultCode.UnknownError, GraphDeleteResultCode.UnknownError, null));

        if (addedUpload)
        {
          this.TotalUploads--;
        }
      }
    }

    /// <summary>
    /// Gets image bytes from an image reference or url asynchronously.
    /// </summary>
    /// <param name="imageReferenceOrUrl">The image reference or url.</param>
    /// <param name="isImageReference">Determines whether it is an image reference.</param>
    private async Task<byte[]> GetImageBytes(string imageReferenceOrUrl, bool isImageReference)
    {
      var bytes = Array.Empty<byte>();

      if (isImageReference)
      {
        bytes = await this._imageCacheService.GetImageBytesAsync(imageReferenceOrUrl);
      }
      else
      {
        if (DataUri.TryParse(imageReferenceOrUrl, out DataUri dataUri))
        {
          bytes = System.Convert.FromBase64String(dataUri.Data);
        }
      }

      return bytes;
    }

    /// <summary>
    /// Rename a file in SharePoint.
    /// </summary>
    /// <param name="id">SharePoint unique identifier.</param>
    /// <param name="newName">New title of the file.</param>
    /// <param name="context">Any context associated with the file.</param>
    public async Task RenameFileAsync(string id, string newName, object context)
    {
      var result = await this._graphDriveWebProvider.RenameFileAsync(id, newName, !(this._appConfigurationService.EffectiveSettings?.UseOnlyDelegatedPermissionsForSharePointWrite?.EffectiveValue ?? true), default);

      if (result.IsSuccess)
      {
        this.MessengerService.Send(new ContentManagementMessage(ContentManagementMessageType.ItemRenamed, ContentManagementItemType.Unknown, result.DriveItem, string.Empty, context, null, null, string.Empty, string.Empty, GraphUploadResultCode.UnknownError, result.ResultCode, GraphDeleteResultCode.UnknownError));
      }
      else
      {
        // Sending the message with GraphDriveItem eliminates the need to
        // cancel the progress indicator when it fails.
        this.MessengerService.Send(new ContentManagementMessage(ContentManagementMessageType.ErrorRenamingItem, ContentManagementItemType.Unknown, result.DriveItem, string.Empty, context, null, null, string.Empty, string.Empty, GraphUploadResultCode.UnknownError, result.ResultCode, GraphDeleteResultCode.UnknownError));
      }
    }

    /// <summary>
    /// Deletes a SharePoint knowledge library item asynchronously.
    /// </summary>
    /// <param name="itemDriveId">SharePoint drive id of the item to be deleted.</param>
    /// <param name="context">Context associated with the item.</param>
    /// <param name="bypassDeletingFromSharePoint">Whether to bypass deleting the item from SharePoint.</param>
    public async Task DeleteSharePointKnowledgeItemAsync(string itemDriveId, KnowledgeCollectionContext context, bool bypassDeletingFromSharePoint = false)
    {
      ContentManagementItemType itemType = context.ItemType switch
      {
        KnowledgeItemType.Image => ContentManagementItemType.Image,
        KnowledgeItemType.VideoRecording => ContentManagementItemType.VideoRecording,
        KnowledgeItemType.File => ContentManagementItemType.File,
        _ => ContentManagementItemType.Unknown
      };

      if (bypassDeletingFromSharePoint)
      {
        this.MessengerService.Send(new ContentManagementMessage(ContentManagementMessageType.ItemDeleted, itemType, null, string.Empty, context, null, null, string.Empty, string.Empty, GraphUploadResultCode.UnknownError, GraphUpdateResultCode.UnknownError, GraphDeleteResultCode.Success));
      }
      else
      {
        var result = await this._graphDriveWebProvider.DeleteFileAsync(itemDriveId, !(this._appConfigurationService.EffectiveSettings?.UseOnlyDelegatedPermissionsForSharePointWrite?.EffectiveValue ?? true), default);
        if (result.IsSuccess)
        {
          this.MessengerService.Send(new ContentManagementMessage(ContentManagementMessageType.ItemDeleted, itemType, null, string.Empty, context, null, null, string.Empty, string.Empty, GraphUploadResultCode.UnknownError, GraphUpdateResultCode.UnknownError, result.ResultCode));
        }
        else
        {
          this.MessengerService.Send(new ContentManagementMessage(ContentManagementMessageType.ErrorDeletingItem, itemType, null, string.Empty, null, null, null, string.Empty, string.Empty, GraphUploadResultCode.UnknownError, GraphUpdateResultCode.UnknownError, result.ResultCode));
        }
      }
    }

    /// <summary>
    /// Queues a request of information about the specified knowledge library item.
    /// </summary>
    /// <param name="id">Id of the knowledge item to get information about.</param>
    /// <param name="itemDriveId">Drive id of the knowledge item to get information about.</param>
    /// <returns>Cached information about the knowledge library if available. Otherwise <see langword="null"/>.</returns>
    public ContentManagementFileInfo RequestFileInfo(string id, string itemDriveId)
    {
      this.CleanupFileInfoCache();

      ContentManagementFileInfo fileInfo = null;
      FileInfoCacheItem cacheItem = null;

      lock (this._cacheLock)
      {
        cacheItem = this._fileInfoCache.Find((item) => item.Id == id && !item.IsExpired);
      }

      if (cacheItem != null)
      {
        fileInfo = cacheItem.Info;
        _ = Task.Run(() => this.MessengerService.Send(new ContentManagementMessage(ContentManagementMessageType.GotFileInfo, ContentManagementItemType.File, null, string.Empty, null, null, null, string.Empty, string.Empty, GraphUploadResultCode.UnknownError, GraphUpdateResultCode.UnknownError, GraphDeleteResultCode.UnknownError, fileInfo)));
      }
      else
      {
        this._fileInfoRequests.Enqueue(new FileInfoRequest(id, itemDriveId));
        this.ProcessFileInfoRequests();
      }

      return fileInfo;
    }

    /// <summary>
    /// Processes File Info Requests.
    /// </summary>
    private void ProcessFileInfoRequests()
    {
      if (!this._processingFileInfoRequests)
      {
        this._processingFileInfoRequests = true;
        _ = Task.Run(this.ProcessFavouriteRequestsAsync);
      }
    }

    /// <summary>
    /// Processes File Info Requests asynchronously.
    /// </summary>
    private async Task ProcessFavouriteRequestsAsync()
    {
      while (this._fileInfoRequests.Count > 0)
      {
        if (this._fileInfoRequests.TryDequeue(out var request))
        {
          await this.LoadFileInfoAsync(request.Id, request.DriveId);
        }
      }

      this._processingFileInfoRequests = false;
    }

    /// <summary>
    /// Loads information about the specified knowledge library item asynchronously.
    /// </summary>
    /// <param name="id">Id of the knowledge item to get information about.</param>
    /// <param name="driveId">Drive id of the knowledge item to get information about.</param>
    /// <returns>Information about the knowledge library item.</returns>
    private async Task<ContentManagementFileInfo> LoadFileInfoAsync(string id, string driveId)
    {
      var graphResult = await this._graphDriveWebProvider.GetFileInfoFromDriveIdAsync(driveId, !(this._appConfigurationService.EffectiveSettings?.UseOnlyDelegatedPermissionsForSharePointRead?.EffectiveValue ?? true), CancellationToken.None);

      ContentManagementFileInfo fileInfo = null;

      if (graphResult.IsSuccess)
      {
        fileInfo = new(id, driveId, graphResult.FileSize, graphResult.WithDelegatedToken);
        this.CacheFileInfo(id, fileInfo);
        this.MessengerService.Send(new ContentManagementMessage(ContentManagementMessageType.GotFileInfo, ContentManagementItemType.File, null, string.Empty, null, null, null, string.Empty, string.Empty, GraphUploadResultCode.UnknownError, GraphUpdateResultCode.UnknownError, GraphDeleteResultCode.UnknownError, fileInfo));
      }
      else
      {
        this.MessengerService.Send(new ContentManagementMessage(ContentManagementMessageType.FailedToGetFileInfo, ContentManagementItemType.File, null, string.Empty, null, null, null, string.Empty, string.Empty, GraphUploadResultCode.UnknownError, GraphUpdateResultCode.UnknownError, GraphDeleteResultCode.UnknownError, new(id, driveId, -1, false)));
      }

      return fileInfo;
    }

    /// <summary>
    /// Caches the information about a knowledge library item.
    /// </summary>
    /// <param name="id">Id of the knowledge item to cache information about.</param>
    /// <param name="fileInfo">Information to be cached.</param>
    private void CacheFileInfo(string id, ContentManagementFileInfo fileInfo)
    {
      FileInfoCacheItem cacheItem = null;

      lock (this._cacheLock)
      {
        DateTime expiration = DateTime.UtcNow.AddHours(1);
        cacheItem = this._fileInfoCache.Find((item) => item.Id == id);
        if (cacheItem == null)
        {
          cacheItem = new(id, fileInfo, expiration);
          this._fileInfoCache.Add(cacheItem);
        }
        else
        {
          cacheItem.Info = fileInfo;
          cacheItem.ExpirationTime = expiration;
        }
      }
    }

    /// <summary>
    /// Cleans up the cached information about library items.
    /// </summary>
    private void CleanupFileInfoCache()
    {
      lock (this._cacheLock)
      {
        this._fileInfoCache.RemoveAll((i) => i.IsExpired);
      }
    }

    /// <summary>
    /// Processing the next upload request in the queue asynchronously.
    /// </summary>
    private async Task ProcessNextUploadRequest()
    {
      if (this._uploadRequests.TryDequeue(out var uploadRequest) && uploadRequest != null)
      {
        await this.ProcessUpload(uploadRequest);
      }
      else
      {
        this.TotalUploads = 0;
        this._uploadInProgress = false;
      }
    }

    /// <summary>
    /// Procesing the upload request asynhronously.
    /// </summary>
    /// <param name="uploadRequestQueueItem">Upload request data.</param>
    private async Task ProcessUpload(UploadRequestQueueItem uploadRequestQueueItem)
    {
      try
      {
        UploadProgress?.Invoke(this, CreateUploadFileProgress(uploadRequestQueueItem, 0, string.Empty));

        IProgress<long> progress;
        GraphUploadResult result;
        if (uploadRequestQueueItem.Type == ContentManagementItemType.VideoRecording)
        {
          long totalBytes = await this._recordingBlobObjectStoreService.GetRecordingTotalSizeAsync(uploadRequestQueueItem.VideoRecordingId);
          if (totalBytes <= 0)
          {
            throw new System.Exception("No video recording data.");
          }

          progress = new Progress<long>((bytesUploaded) =>
          {
            UploadProgress?.Invoke(this, CreateVideoRecordingUploadFileProgress(uploadRequestQueueItem, bytesUploaded, totalBytes));
          });

          var fileChunkEnumerable = await this._recordingBlobObjectStoreService.GetRecordingBlobObjectStoreEnumerableAsync(uploadRequestQueueItem.VideoRecordingId);
          if (fileChunkEnumerable == null)
          {
            throw new System.Exception("No video recording data.");
          }

          result = await this._graphDriveWebProvider.UploadLargeFileAsync(uploadRequestQueueItem.FileName, uploadRequestQueueItem.Path, fileChunkEnumerable, totalBytes, progress, uploadRequestQueueItem.UploadSession);
        }
        else
        {
          progress = new Progress<long>((p) =>
          {
            UploadProgress?.Invoke(this, CreateUploadFileProgress(uploadRequestQueueItem, p, string.Empty));
          });

          result = await this._graphDriveWebProvider.UploadLargeFileAsync(uploadRequestQueueItem.FileName, uploadRequestQueueItem.Path, uploadRequestQueueItem.ItemBytes, uploadRequestQueueItem.ItemStream, progress, uploadRequestQueueItem.UploadSession);
        }

        if (result.DriveItem != null)
        {
          UploadProgress?.Invoke(this, CreateUploadFileProgress(uploadRequestQueueItem, uploadRequestQueueItem.ItemSize, result.DriveItem.WebUrl));

          if (uploadRequestQueueItem.Type == ContentManagementItemType.VideoRecording)
          {
            this.MessengerService.Send(new ContentManagementMessage(ContentManagementMessageType.ItemUploaded, ContentManagementItemType.VideoRecording, result.DriveItem, uploadRequestQueueItem.BlobUrl, uploadRequestQueueItem.Context, null, null, uploadRequestQueueItem.FileName, string.Empty, GraphUploadResultCode.Success, GraphUpdateResultCode.UnknownError, GraphDeleteResultCode.UnknownError));
          }
          else if (uploadRequestQueueItem.Type == ContentManagementItemType.Image)
          {
            this.MessengerService.Send(new ContentManagementMessage(ContentManagementMessageType.ItemUploaded, ContentManagementItemType.Image, result.DriveItem, uploadRequestQueueItem.ImageReferenceOrUrl, uploadRequestQueueItem.Context, uploadRequestQueueItem.Analysis, uploadRequestQueueItem.Location, uploadRequestQueueItem.FileName, uploadRequestQueueItem.IsImageReference ? uploadRequestQueueItem.BlobUrl : uploadRequestQueueItem.ImageReferenceOrUrl, GraphUploadResultCode.Success, GraphUpdateResultCode.UnknownError, GraphDeleteResultCode.UnknownError, null));
          }
          else
          {
            this.MessengerService.Send(new ContentManagementMessage(ContentManagementMessageType.ItemUploaded, uploadRequestQueueItem.Type, result.DriveItem, string.Empty, uploadRequestQueueItem.Context, null, null, uploadRequestQueueItem.FileName, string.Empty, GraphUploadResultCode.Success, GraphUpdateResultCode.UnknownError, GraphDeleteResultCode.UnknownError));
          }
        }
        else
        {
          this.MessengerService.Send(
            new ContentManagementMessage(
              ContentManagementMessageType.ErrorUploadingItem,
              uploadRequestQueueItem.Type,
              null,
              GetItemReferenceForUpload(uploadRequestQueueItem),
              null,
              null,
              null,
              uploadRequestQueueItem.FileName,
              string.Empty,
              result.ResultCode,
              GraphUpdateResultCode.UnknownError,
              GraphDeleteResultCode.UnknownError));
        }
      }
      catch (Exception exc)
      {
        this._logger.LogError(exc, "Error processing upload: {Message}", exc.Message);

        this.MessengerService.Send(new ContentManagementMessage(ContentManagementMessageType.ErrorUploadingItem, uploadRequestQueueItem.Type, null, GetItemReferenceForUpload(uploadRequestQueueItem), null, null, null, uploadRequestQueueItem.FileName, "", GraphUploadResultCode.UnknownError, GraphUpdateResultCode.UnknownError, GraphDeleteResultCode.UnknownError));
      }
      finally
      {
        if (uploadRequestQueueItem.Type == ContentManagementItemType.VideoRecording)
        {
          await this._recordingBlobObjectStoreService.DeleteAllRecordingBlobsByRecordingIdAsync(uploadRequestQueueItem.VideoRecordingId);
        }

        uploadRequestQueueItem.ItemStream?.Dispose();
      }

      await this.ProcessNextUploadRequest();
    }

    /// <summary>
    /// Creates an upload progress event args object based on the specified item.
    /// </summary>
    /// <param name="uploadRequestQueueItem">Item to be used to create the upload progress object.</param>
    /// <param name="bytesUploaded">Number of bytes uploaded.</param>
    /// <param name="uploadedUrl">Url of the item if uploaded, empty string if not.</param>
    /// <returns>Upload progress object.</returns>
    private static UploadFileProgress CreateUploadFileProgress(UploadRequestQueueItem uploadRequestQueueItem, long bytesUploaded, string uploadedUrl)
    {
      return new UploadFileProgress
      {
        Id = uploadRequestQueueItem.UploadId,
        FileUrl = uploadRequestQueueItem.IsImageReference ? uploadRequestQueueItem.BlobUrl : uploadRequestQueueItem.ImageReferenceOrUrl,
        BytesTotal = uploadRequestQueueItem.ItemSize,
        BytesUploaded = bytesUploaded,
        QueuePosition = uploadRequestQueueItem.Position,
        UploadedUrl = uploadedUrl,
        Context = uploadRequestQueueItem.Context
      };
    }

    /// <summary>
    /// Creates an upload progress event args object based on the specified video recording.
    /// </summary>
    /// <param name="uploadRequestQueueItem">Item to be used to create the upload progress object.</param>
    /// <param name="bytesUploaded">Number of bytes uploaded.</param>
    /// <param name="bytesTotal">Total size of the recording.</param>
    /// <returns>Upload progress object.</returns>
    private static UploadFileProgress CreateVideoRecordingUploadFileProgress(UploadRequestQueueItem uploadRequestQueueItem, long bytesUploaded, long bytesTotal)
    {
      return new UploadFileProgress
      {
        Id = uploadRequestQueueItem.UploadId,
        BytesTotal = bytesTotal,
        BytesUploaded = bytesUploaded,
        QueuePosition = uploadRequestQueueItem.Position,
        Context = uploadRequestQueueItem.Context
      };
    }

    /// <summary>
    /// Gets the reference associated with the specified upload request for posting notification messages.
    /// </summary>
    /// <param name="uploadRequestQueueItem">Upload request.</param>
    /// <returns>Reference.</returns>
    private static string GetItemReferenceForUpload(UploadRequestQueueItem uploadRequestQueueItem)
    {
      string itemReference = string.Empty;

      switch(uploadRequestQueueItem.Type)
      {
        case ContentManagementItemType.Image:
          itemReference = uploadRequestQueueItem.ImageReferenceOrUrl;
          break;
        case ContentManagementItemType.VideoRecording:
          itemReference = uploadRequestQueueItem.BlobUrl;
          break;
        default:
          break;
      }

      return itemReference;
    }

    /// <summary>
    /// Item to be used when adding item to the queue to be uploaded.
    /// </summary>
    private sealed class UploadRequestQueueItem
    {
      /// <summary>
      /// Upload identifier.
      /// </summary>
      public Guid UploadId = Guid.NewGuid();

      /// <summary>
      /// Type of the item being uploaded.
      /// </summary>
      public ContentManagementItemType Type;

      /// <summary>
      /// The upload session to used to resume an upload.
      /// </summary>
      public GraphUploadSession UploadSession;

      /// <summary>
      /// Blob url for the item being uploaded.
      /// </summary>
      public string BlobUrl = string.Empty;

      /// <summary>
      /// Byte array representing the item being uploaded.
      /// </summary>
      public byte[] ItemBytes;

      /// <summary>
      /// Stream containing the item being uploaded.
      /// </summary>
      public Stream ItemStream;

      /// <summary>
      /// File name of the item being uploaded.
      /// </summary>
      public string FileName = string.Empty;

      /// <summary>
      /// Path to the item being uploaded.
      /// </summary>
      public string Path = string.Empty;

      /// <summary>
      /// Reference to the item being uploaded.
      /// </summary>
      public string ImageReferenceOrUrl = string.Empty;

      /// <summary>
      /// Determines if image reference or url member contains an image reference guid or image DataUri.
      /// </summary>
      public bool IsImageReference = false;

      /// <summary>
      /// Id of the video recording.
      /// </summary>
      public string VideoRecordingId = string.Empty;

      /// <summary>
      /// The context in which the item is being uploaded.
      /// </summary>
      public object Context;

      /// <summary>
      /// The position of the item in the upload queue.
      /// </summary>
      public int Position;

      /// <summary>
      /// The items analysis.
      /// </summary>
      public CVAnalysis Analysis;

      /// <summary>
      /// Location where the item was captured.
      /// </summary>
      public GeoCoordinate Location;

      /// <summary>
      /// Gets the item size of the item being uploaded.
      /// </summary>
      public long ItemSize => this.ItemStream?.Length ?? this.ItemBytes?.Length ?? 0;
    }

    /// <summary>
    /// A request for information about a knowledge library item.
    /// </summary>
    /// <param name="Id">Id of the knowledge item.</param>
    /// <param name="DriveId">Drive id of the knowledge item.</param>
    private sealed record FileInfoRequest(string Id, string DriveId);

    /// <summary>
    /// Cached information about a knowledge library item.
    /// </summary>
    private sealed class FileInfoCacheItem
    {
      public FileInfoCacheItem(string id, ContentManagementFileInfo info, DateTime? expirationTime = null)
      {
        this.Id = id;
        this.Info = info;
        if (expirationTime.HasValue)
        {
          this.ExpirationTime = expirationTime.Value;
        }
      }

      public string Id { get; set; }

      public ContentManagementFileInfo Info { get; set; }

      public bool IsExpired => DateTime.UtcNow > this.ExpirationTime;

      public DateTime ExpirationTime { get; set; } = DateTime.UtcNow.AddHours(1);
    }

    /// <summary>
    /// List of cached information about knowledge library items.
    /// </summary>
    private sealed class FileInfoCacheItemList : List<FileInfoCacheItem>
    {
    }
  }
}
