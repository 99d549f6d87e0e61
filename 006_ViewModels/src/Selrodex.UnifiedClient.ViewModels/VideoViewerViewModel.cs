using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>
/// A view model for the video viewer. Used for call recordings as well as content management recordings.
/// </summary>
public partial class VideoViewerViewModel(IKnowledgeCollectionService knowledgeCollectionService,
                                  IVideoService videoService,
                                  ICallService callService) : ViewModelBase, IVideoViewerViewModel
{
    #region Private Fields

    private readonly IKnowledgeCollectionService _knowledgeCollectionService = knowledgeCollectionService;
    private readonly IVideoService _videoService = videoService;
    private readonly ICallService _callService = callService;

    private bool _disposed;

    #endregion

    #region Properties

    /// <summary>
    /// Id of the knowledge collection containing the recording.
    /// </summary>
    public string CollectionId { get; set; } = string.Empty;

    /// <summary>
    /// The name of the knowledge collection containing the recording.
    /// </summary>
    [ObservableProperty]
    private string _collectionName = string.Empty;

    /// <summary>
    /// The Office365 URL to the video recording.
    /// </summary>
    [ObservableProperty]
    private string? _videoRecordingEmbedUrl;

    /// <summary>
    /// The name of the video recording.
    /// </summary>
    [ObservableProperty]
    private string? _videoRecordingName;

    /// <summary>
    /// The drive id for the video recording.
    /// </summary>
    [ObservableProperty]
    private string? _videoRecordingDriveId;

    #endregion

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public async Task InitializeAsync(string collectionId, string recordingId, bool isCallRecording)
    {
        CollectionId = collectionId;
        CollectionName = string.Empty;
        VideoRecordingName = null;
        VideoRecordingEmbedUrl = null;
        VideoRecordingDriveId = null;

        await SelectVideoAsync(recordingId, isCallRecording);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
    }

    #region UI Commands

    /// <summary>
    /// Triggers a browser download of the video recording when pressed.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanTriggerBrowserDownload))]
    public async Task TriggerBrowserDownloadAsync()
    {
        if (!string.IsNullOrWhiteSpace(VideoRecordingDriveId))
        {
            await _knowledgeCollectionService.TriggerSharePointKnowledgeItemBrowserDownloadAsync(VideoRecordingDriveId);
        }
    }

    /// <summary>
    /// Determines if can trigger browser download
    /// </summary>
    private bool CanTriggerBrowserDownload()
    {
        return !string.IsNullOrWhiteSpace(VideoRecordingDriveId);
    }

    #endregion

    #region Internal and Supporting Methods
    /// <summary>
    /// This method selects the video to display in the video viewer based on the passed in recordingId and knowledge collection.
    /// </summary>
    /// <param name="recordingId">Id of the recording to display.</param>
    /// <param name="isCallRecording">True if the recording is a call recording, false otherwise.</param>
    private async Task SelectVideoAsync(string recordingId, bool isCallRecording)
    {
        if (!string.IsNullOrWhiteSpace(CollectionId))
        {
            var collection = _knowledgeCollectionService.KnowledgeCollections.FirstOrDefault(c => c.Id == CollectionId);
            if (collection != null)
            {
                CollectionName = collection.Name;

                string videoDriveId = string.Empty;
                string videoDisplayName = string.Empty;
                string? videoServerCallId = string.Empty;

                if (isCallRecording)
                {
                    CallRecordingKnowledgeItem? recording = collection.CallRecordings.Find(i => i.Id == recordingId);
                    videoDriveId = recording != null ? recording.DriveId : string.Empty;
                    videoDisplayName = recording != null ? recording.DisplayName : string.Empty;
                    videoServerCallId = recording?.ServerCallId;
                }
                else
                {
                    VideoRecordingKnowledgeItem? recording = collection.VideoRecordings.Find(i => i.Id == recordingId);
                    videoDriveId = recording != null ? recording.DriveId : string.Empty;
                    videoDisplayName = recording != null ? recording.DisplayName : string.Empty;
                    videoServerCallId = recording?.ServerCallId;
                }

                string? serverCallId = _callService.IsCallActive ? await _callService.GetServerCallIdAsync() : null;
                bool isCurrentActiveCallRecording = !string.IsNullOrEmpty(serverCallId) && videoServerCallId == serverCallId;

                string videoEmbedUrl = await _videoService.GetVideoEmbedUrlAsync(videoDriveId, isCurrentActiveCallRecording);

                if (!string.IsNullOrWhiteSpace(videoEmbedUrl))
                {
                    VideoRecordingName = videoDisplayName;
                    VideoRecordingEmbedUrl = videoEmbedUrl;
                    VideoRecordingDriveId = videoDriveId;
                }
            }
        }
    }

    #endregion
}
