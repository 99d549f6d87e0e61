/*
 * Tracks upload activity for display by combining local uploads reported by the content management
 * service with remote uploads reported by the remote capture service. The constructor subscribes
 * to the progress event and to change callbacks on each service's count. Those callbacks refresh
 * the per-source totals and their sum, and when local uploads reach zero they clear the current
 * image, percentage, queue position and per-file progress record. Progress events update the shown
 * image and percentage only when a file's byte count moves forward.
 */
using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Services.Call;
using Selrodex.UnifiedClient.Utility.Extensions;
using Strings = Selrodex.UnifiedClient.Resources.Strings;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public partial class UploadProgressViewModel : ViewModelBase, IUploadProgressViewModel
{
    [ObservableProperty]
    private int _totalUploads;
    [ObservableProperty]
    private int _totalLocalUploads;
    [ObservableProperty]
    private int _totalRemoteUploads;
    [ObservableProperty]
    private string? _currentImageUrl;
    [ObservableProperty]
    private int _currentImageProgress;
    [ObservableProperty]
    private int _currentQueuePosition;
    [ObservableProperty]
    private string _remoteUploadUserName = string.Empty;

    private readonly IContentManagementService _contentManagementService;
    private readonly IRemoteCaptureService _remoteCaptureService;
    /// <summary>
    /// Holds the last byte count reported for each upload id, so progress events that do not
    /// advance can be ignored; it is emptied when local uploads drop to zero.
    /// </summary>
    private readonly ConcurrentDictionary<System.Guid, long> _progress = new ();

    public UploadProgressViewModel(IContentManagementService contentManagementService, IRemoteCaptureService remoteCaptureService)
    {
        _contentManagementService = contentManagementService;
        _remoteCaptureService = remoteCaptureService;

        // Register events

        _contentManagementService.UploadProgress += ContentManagementService_UploadProgress;
        _contentManagementService.RegisterPropertyChangedCallback(s => s.TotalUploads, HandleLocalUploadsChanged);
        _remoteCaptureService.RegisterPropertyChangedCallback(s => s.CurrentRemoteUploads, HandleRemoteUploadsChanged);
    }

    private void HandleLocalUploadsChanged()
    {
        TotalLocalUploads = _contentManagementService.TotalUploads;
        // Each handler recomputes the sum from both cached counts, so it stays correct whichever
        // service reports a change first.
        TotalUploads = TotalLocalUploads + TotalRemoteUploads;
        if (TotalLocalUploads == 0)
        {
            // There are no more image uploads, reset.
            CurrentImageUrl = null; // Bind to view when this happens to not have the old uploading image hang around
            CurrentImageProgress = 0;
            CurrentQueuePosition = 0;
            _progress.Clear();
        }
    }

    private void HandleRemoteUploadsChanged()
    {
        // Only the first remote upload's participant name is shown; when there is none, the
        // localized unknown label is used.
        if (_remoteCaptureService.CurrentRemoteUploads.Count > 0)
        {
            RemoteUploadUserName = _remoteCaptureService.CurrentRemoteUploads[0].RemoteParticipantName;
        }
        else
        {
            RemoteUploadUserName = Strings.Unknown;
        }
        TotalRemoteUploads = _remoteCaptureService.CurrentRemoteUploads.Count;
        TotalUploads = TotalLocalUploads + TotalRemoteUploads;
    }

    private void ContentManagementService_UploadProgress(object? sender, UploadFileProgress e)
    {
        bool makeProgress = false;
        if (!_progress.ContainsKey(e.Id))
        {
            _progress.TryAdd(e.Id, e.BytesUploaded);
            makeProgress = true;
        }
        
        // The first event for an id always passes; later events pass only if more bytes were sent,
        // so repeated or out-of-order reports are dropped.
        if (makeProgress || _progress[e.Id] < e.BytesUploaded)
        {
            if (e.BytesUploaded == 0)
            {
                // ContentManagementService has signaled this file is beginning an upload, update the image URL for local file copy and update the queue position
                CurrentImageUrl = e.FileUrl;
                CurrentQueuePosition = e.QueuePosition;
            }
            if (e.BytesTotal > 0)
            {
                // Multiplying before dividing keeps precision in integer math: 512 of 2048 bytes
                // gives 51200 / 2048 = 25 percent. A zero total skips the update and so avoids
                // dividing by zero.
                CurrentImageProgress = (int)((e.BytesUploaded * 100) / e.BytesTotal);
            }
            _progress[e.Id] = e.BytesUploaded;
        }
    }
}
