/*
 * Manages a local camera preview and exposes it as a video stream view model only while the
 * preview's default view is rendering. Starting caches the selected camera, creates the preview
 * through the device manager and hooks IsRenderingChanged, which clears or rebuilds
 * PreviewViewModel as rendering toggles. Stopping and disposing unhook that event, clear the view
 * model and close the preview, and after disposal both start and stop return at once. A
 * SelectedCameraChanged notification refreshes the cached camera and switches the open preview's
 * source instead of recreating it.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Call;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Utility.Notification;
using System;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.ViewModels.Call;

public partial class CameraPreviewViewModel : ObservableObject, ICameraPreviewViewModel, IAsyncDisposable
{
    /// <summary>
    /// The generated property raises change notifications, and it is non-null only while the
    /// preview view reports rendering.
    /// </summary>
    [ObservableProperty]
    private IVideoStreamViewModel? previewViewModel;

    private readonly IDeviceManagerService _deviceManagerService;
    private readonly IMapper _mapper;
    private ILocalCameraPreview _localCameraPreview;
    private Services.Models.Call.VideoDeviceInfo? _selectedCamera;
    /// <summary>
    /// This is set only after cleanup finishes, so StopCameraPreviewAsync still runs during
    /// disposal and later calls do nothing.
    /// </summary>
    private bool _disposed;

    public CameraPreviewViewModel(IDeviceManagerService deviceManagerService, IMapper mapper)
    {
        _deviceManagerService = deviceManagerService;
        _mapper = mapper;
        _deviceManagerService.NotificationRaised += HandleDeviceManagerNotifications;
    }

    public async ValueTask DisposeAsync()
    {
        await DisposeCoreAsync().ConfigureAwait(false);
        GC.SuppressFinalize(this);
    }

    protected virtual async ValueTask DisposeCoreAsync()
    {
        // The guard lets repeated DisposeAsync or CloseAsync calls pass without unhooking or
        // closing twice.
        if (!_disposed)
        {
            _deviceManagerService.NotificationRaised -= HandleDeviceManagerNotifications;

            // This must come before _disposed is set, because StopCameraPreviewAsync returns early
            // once the object is disposed.
            await StopCameraPreviewAsync().ConfigureAwait(false);

            _disposed = true;
        }
    }

    public async Task CloseAsync()
    {
        await DisposeAsync();
    }

    public async Task StartCameraPreviewAsync()
    {
        if (_disposed)
        {
            return;
        }

        // The camera is queried only on the first start. Later changes arrive through
        // HandleDeviceManagerNotifications.
        _selectedCamera ??= await _deviceManagerService.GetSelectedCameraAsync();

        // An existing view model means a preview is already rendering, so nothing is done, and
        // with no selected camera the state stays unchanged.
        if (PreviewViewModel == null && _selectedCamera.HasValue)
        {
            // This closes a preview left by an earlier start that never began rendering, since
            // PreviewViewModel is still null, before a new one replaces it.
            if (_localCameraPreview != null)
            {
                await _localCameraPreview.CloseAsync();
                _localCameraPreview = null;
            }

            _localCameraPreview =
                await _deviceManagerService.CreateLocalCameraPreviewAsync(_mapper.Map<Services.Models.Call.VideoDeviceInfo>(_selectedCamera.Value));

            if (_localCameraPreview != null)
            {
                _localCameraPreview.DefaultView.IsRenderingChanged += LocalCameraPreview_DefaultView_IsRenderingChanged;

                // If the view is not rendering yet, the IsRenderingChanged handler creates the
                // view model later.
                if (_localCameraPreview.DefaultView.IsRendering)
                {
                    PreviewViewModel = new VideoStreamViewModel(_mapper, _localCameraPreview);
                }
            }
        }
    }

    public async Task StopCameraPreviewAsync()
    {
        if (_disposed)
        {
            return;
        }

        if (PreviewViewModel != null)
        {
            PreviewViewModel = null;
        }

        if (_localCameraPreview != null)
        {
            _localCameraPreview.DefaultView.IsRenderingChanged -= LocalCameraPreview_DefaultView_IsRenderingChanged;
            await _localCameraPreview.CloseAsync();
            _localCameraPreview = null;
        }
    }

    private async void HandleDeviceManagerNotifications(NotificationArgs<DeviceManagerNotificationCode> notification)
    {
        // The cache is updated even when no preview is open, so the next start uses the newly
        // selected camera.
        if (notification.Code == DeviceManagerNotificationCode.SelectedCameraChanged)
        {
            _selectedCamera = await _deviceManagerService.GetSelectedCameraAsync();
            if (_localCameraPreview != null && _selectedCamera.HasValue)
            {
                await _localCameraPreview.SwitchSourceAsync(_selectedCamera.Value);
            }
        }
    }

    private void LocalCameraPreview_DefaultView_IsRenderingChanged(object? sender, IsRenderingChangedEventArgs e)
    {
        // Clearing first means a rendering restart produces a fresh VideoStreamViewModel, while a
        // stop in rendering leaves the property null.
        if (PreviewViewModel != null)
        {
            PreviewViewModel = null;
        }

        if (_localCameraPreview != null && e.IsRendering)
        {
            PreviewViewModel = new VideoStreamViewModel(_mapper, _localCameraPreview);
        }
    }
}
