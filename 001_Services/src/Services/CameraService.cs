/*
 * Wraps a JavaScript camera module in a .NET service. Every hardware action, such as starting and
 * stopping video, capturing images, the flashlight, listing cameras and the recording stream, is a
 * call by function name through the module helper set up in the constructor. StartCameraAsync is
 * the main path: it lists cameras once through GetAvailableCamerasAsync, which renames generic
 * entries, resolves each camera's facing and picks front and back ids. It then starts video on the
 * chosen device, saves the choice in user settings, checks for flashlight support and builds a
 * media recorder. Observable properties publish camera, flashlight and recording state to
 * bindings. Messenger messages reload saved camera ids at login and make the recording store
 * available, so recording appears only once the camera has started and that store exists.
 */
using AutoMapper;
using CommunityToolkit.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services.MediaRecorder;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.Camera;
using Selrodex.UnifiedClient.Services.Models.JS;
using Selrodex.UnifiedClient.Utility.Helpers;
using Selrodex.UnifiedClient.Utility.Notification;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using NotificationHelper = Selrodex.UnifiedClient.Utility.Notification.NotificationHelper;

namespace Selrodex.UnifiedClient.Services;

/// <summary>
/// Camera Service is the interface between Web browser
/// and the Camera. It is responsible for the creation
/// of the camera capture service.
/// </summary>
public partial class CameraService : ServiceBase<CameraNotificationCode>, ICameraService
{
    /// <summary>
    /// Each JS constant is the name of a function in the JavaScript camera module, passed to the
    /// helper's Invoke calls, so each string must match that function's name in the JavaScript
    /// exactly.
    /// </summary>
    public const string JSStartVideoAsyncFunction = "startVideoAsync";

    public const string JSGetAvailableCameras = "getAvailableCamerasAsync";

    private const string JSResumeVideoFunction = "resumeVideo";

    private const string JSStopVideoFunction = "stopVideo";

    private const string JSCaptureImageReferenceAsyncFunction = "captureImageAsync";

    private const string JSGetFrontCameraAsyncFunction = "getFrontCameraAsync";

    private const string JSGetBackCameraAsyncFunction = "getBackCameraAsync";

    private const string JSGetCameraFacingAsyncFunction = "getCameraFacingAsync";

    private const string JSPromptForPermissionFunction = "promptForPermission";

    private const string JSGetRecordingStream = "getRecordingStream";

    private const string JSSetIsRecordingActive = "setIsRecordingActive";

    private const string JSIsFlashlightSupportedFunction = "isFlashlightSupported";

    private const string JSStartFlashlightAsyncFunction = "startFlashlightAsync";

    private const string JSStopFlashlightAsyncFunction = "stopFlashlightAsync";

    /// <summary>
    /// Keys under which the selected, front and back camera ids are saved through the user settings
    /// service. StartCameraAsync writes them and HandleLoginMessage reads them back.
    /// </summary>
    private const string SelectedCameraKey = "SelectedCamera";

    private const string FrontCameraKey = "FrontCamera";

    private const string BackCameraKey = "BackCamera";

    private bool disposed;

    /// <summary>
    /// Saved on every StartCameraAsync call so that SetSelectedCameraIdAsync can restart video on
    /// the same element without the caller passing it again.
    /// </summary>
    private ElementReference _videoElementReference;

    /// <summary>
    /// Guards most JS calls below. It is set after a start attempt that does not throw, even if JS
    /// returned no camera, and is cleared by StopCameraAsync.
    /// </summary>
    [ObservableProperty] private bool _isStarted;

    [ObservableProperty] private object? _context;

    [ObservableProperty] private JSCameraInfo? _selectedCamera;

    [ObservableProperty] private bool _isVideoRecordingActive;

    [ObservableProperty] private bool _isVideoRecordingAvailable;

    [ObservableProperty] private bool _isFlashlightEnabled;

    [ObservableProperty] private bool _isFlashlightSupported;

    /// <summary>
    /// Mirrors the recorder's request state through the mapper. StartRecordingAsync only proceeds
    /// while this is Idle.
    /// </summary>
    [ObservableProperty] private VideoRecordingRequestState _videoRecordingRequestState =
        VideoRecordingRequestState.Idle;

    /// <summary>
    /// True only when GetFrontBackCamerasAsync found non-empty and distinct front and back ids.
    /// </summary>
    [ObservableProperty] private bool _canToggleFrontBackCamera;

    private readonly IUserSettingsService _userSettingsService;

    private readonly IJSModuleHelper _jsCameraService;

    private readonly IAppConfigurationService _appConfigurationService;

    private readonly IImageCacheService _imageCacheService;

    private readonly IMediaRecorderService _mediaRecorderService;

    private readonly IObjectUrlCacheService _objectUrlCacheService;

    private readonly IRecordingBlobManagementService _recordingBlobManagementService;

    private readonly IOSInfoService _osInfoService;

    private readonly IMapper _mapper;

    private readonly ILogger _logger;

    private IMediaRecorder? _mediaRecorder;

    /// <summary>
    /// Camera id, not device id, of the preferred camera. Empty means no choice yet, and
    /// GetAvailableCamerasAsync then fills in a platform default.
    /// </summary>
    private string _selectedCameraId = string.Empty;

    private string? _frontCameraId;

    private string? _backCameraId;

    /// <summary>
    /// Set after the first enumeration that does not throw, so later calls return the cached list
    /// unless force is true.
    /// </summary>
    private bool _gotCameras;

    /// <summary>
    /// Becomes true on the DbCreated message. CreateMediaRecorderAsync builds nothing until it is
    /// set.
    /// </summary>
    private bool _recordingBlobObjectStoreAvailable;

    /// <summary>
    /// Maps a recording id returned by the recorder's StartAsync to the knowledge collection it was
    /// started for. An entry is removed when that recording stops, and all entries are cleared when
    /// the recorder is torn down.
    /// </summary>
    private readonly Dictionary<string, string> _recordingKnowledgeCollectionIds = [];

    /// <summary>
    /// Enumerated cameras after UpdateCamerasAsync has renamed generic ids and filled in each
    /// facing.
    /// </summary>
    private List<JSCameraInfo> _cameras = [];

    public CameraService(IBaseServices baseServices, IJSModuleHelper jsCameraService,
        IUserSettingsService userSettingsService, IAppConfigurationService appConfigurationService,
        IImageCacheService imageCacheService, IMediaRecorderService mediaRecorderService,
        IObjectUrlCacheService objectUrlCacheService, IRecordingBlobManagementService recordingBlobManagementService,
        IOSInfoService osInfoService, IMapper mapper, ILogger<CameraService> logger)
        : base(baseServices)
    {
        _jsCameraService = jsCameraService;
        // Configures the helper with this class's name and the module's script folder. Every JS
        // function name above is invoked through this helper afterwards.
        _jsCameraService.Initialize(GetType().Name, "./_content/Selrodex.UnifiedClient.Services.JS/js/", 20);
        _userSettingsService = userSettingsService;
        _appConfigurationService = appConfigurationService;
        _imageCacheService = imageCacheService;
        _mediaRecorderService = mediaRecorderService;
        _objectUrlCacheService = objectUrlCacheService;
        _recordingBlobManagementService = recordingBlobManagementService;
        _osInfoService = osInfoService;
        _mapper = mapper;
        _logger = logger;
        // Subscribes to login and recording-store messages. From here on, HandleLoginMessage may
        // overwrite the camera id fields.
        RegisterEvents();
    }

    ~CameraService()
    {
        Dispose(false);
    }

    #region Dispose implementation

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposed)
        {
            if (disposing)
            {
                return;
            }

            disposed = true;
        }
    }

    #endregion
    public void SetContext(object context)
    {
        Context = context;
    }

    /// <summary>
    /// Prompt for permission to:
    /// use camera,
    /// and optionally microphone (default: false)
    /// </summary>
    /// <param name="alsoPromptForAudio">optional, also prompt for audio</param>
    public async Task PromptForPermissionAsync(bool alsoPromptForAudio = false)
    {
        await _jsCameraService.InvokeVoidAsync(JSPromptForPermissionFunction, alsoPromptForAudio);
    }

    /// <summary>
    /// Starts the camera,
    /// obtains list of cameras,
    /// sets browser object reference
    /// and calls js layer capture.
    /// </summary>
    /// <param name="elementReference">element reference to html component</param>
    /// <param name="cameraId">camera id</param>
    public async Task StartCameraAsync(ElementReference elementReference, string? cameraId = null)
    {
        // Saved before the IsStarted check, so a call on a camera that is already running still
        // updates the element later used by SetSelectedCameraIdAsync.
        _videoElementReference = elementReference;
        try
        {
            if (!IsStarted)
            {
                // Runs first so that _cameras and _selectedCameraId are filled before a device is
                // chosen. After the first time it returns the cached list.
                await GetAvailableCamerasAsync();

                // Order of precedence is the explicit cameraId, then the current SelectedCamera,
                // then the saved id. That id is turned into a device id, and if no camera matches,
                // null is passed to the JS start function.
                string id = cameraId ?? SelectedCamera?.Id ?? _selectedCameraId;
                string? deviceId = _cameras.Find(cam => cam.Id == id)?.DeviceId;

                JSCameraInfo? camera =
                    await _jsCameraService.InvokeAsync<JSCameraInfo?>(JSStartVideoAsyncFunction, Strings.Camera,
                        elementReference, deviceId);
                if (camera != null)
                {
                    // The JS result is matched back to the list by device id, so SelectedCamera
                    // becomes the list's own object, with its facing and renamed id, updated with
                    // the stream's width and height. A result with no match is used as returned.
                    SelectedCamera = _cameras.Find(cam => cam.DeviceId == camera.DeviceId);
                    if (SelectedCamera != null)
                    {
                        SelectedCamera.Width = camera.Width;
                        SelectedCamera.Height = camera.Height;
                    }
                    else
                    {
                        SelectedCamera = camera;
                    }

                    // If the id is still the generic Strings.Camera label, the list entry with the
                    // same device id supplies its id instead.
                    if (SelectedCamera.Id == Strings.Camera)
                    {
                        JSCameraInfo? selectedCamera = _cameras.Find(c => c.DeviceId == SelectedCamera.DeviceId);
                        if (selectedCamera != null)
                        {
                            SelectedCamera.Id = selectedCamera.Id;
                        }
                    }

                    _selectedCameraId = SelectedCamera.Id;
                    await _userSettingsService.SetAsync(SelectedCameraKey, _selectedCameraId);

                    // Only the facings "front" and "back" update the remembered ids, and any other
                    // facing leaves both unchanged. Example: starting a camera with Facing "back"
                    // and Id "cam-b" saves "cam-b" under both the SelectedCamera and BackCamera
                    // keys.
                    switch (SelectedCamera.Facing)
                    {
                        case "front":
                            _frontCameraId = SelectedCamera.Id;
                            await _userSettingsService.SetAsync(FrontCameraKey, _frontCameraId);
                            break;

                        case "back":
                            _backCameraId = SelectedCamera.Id;
                            await _userSettingsService.SetAsync(BackCameraKey, _backCameraId);
                            break;
                    }
                }

                // Set even when JS returned null, so the flashlight check and recorder creation
                // below see a started camera.
                IsStarted = true;

                IsFlashlightSupported = await GetIsFlashlightSupportedAsync();

                // Recorder creation also needs the recording store flag. If the store message has
                // not arrived yet, HandleRecordingBlobObjectStoreMessage creates the recorder
                // later.
                await CreateMediaRecorderAsync();
            }
        }
        catch (Exception ex)
        {
            // Errors go to the console and are raised as a notification. IsStarted stays false if
            // the exception came before it was set.
            Console.WriteLine("StartCameraAsync: " + ex.Message);
            NotificationHelper.RaiseError(CameraNotificationCode.ErrorStartingCamera, context: ex);
        }
    }

    /// <summary>
    /// Stops the camera.
    /// </summary>
    public async Task StopCameraAsync()
    {
        try
        {
            if (IsStarted)
            {
                // JS stop is only called for a running camera, but the three flags below are reset
                // whenever that call does not throw, even if the camera was never started.
                await _jsCameraService.InvokeVoidAsync(JSStopVideoFunction);
            }

            IsStarted = false;
            IsFlashlightEnabled = false;
            IsFlashlightSupported = false;
        }
        catch (Exception ex)
        {
            Console.WriteLine("StopCameraAsync: " + ex.Message);
            NotificationHelper.RaiseError(CameraNotificationCode.ErrorStoppingCamera, context: ex);
        }
    }

    /// <summary>
    /// Resumes the video.
    /// Needs to be called during Page.OnAfterRenderAsync
    /// or Page.OnAfterRender
    /// since it is dependent on successfully loading the video element.
    /// </summary>
    public async Task ResumeVideoAsync()
    {
        try
        {
            if (IsStarted)
            {
                // Failures here are only logged; no notification is raised, unlike start and stop.
                await _jsCameraService.InvokeVoidAsync(JSResumeVideoFunction);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception in {MethodName}", nameof(ResumeVideoAsync));
        }
    }

    /// <summary>
    /// Toggles the camera facing user or away from user.
    /// </summary>
    /// <param name="elementReference">element reference to html component</param>
    public async Task ToggleFrontBackCameraAsync(ElementReference elementReference)
    {
        // Does nothing unless distinct front and back ids were found. With no selection, or with
        // the front camera selected, it switches to the back camera, otherwise to the front. Each
        // switch is a full stop and restart, so the flashlight check and recorder creation run
        // again.
        if (CanToggleFrontBackCamera)
        {
            if (SelectedCamera == null || SelectedCamera.Id == _frontCameraId)
            {
                await StopCameraAsync();
                await StartCameraAsync(elementReference, _backCameraId);
            }
            else
            {
                await StopCameraAsync();
                await StartCameraAsync(elementReference, _frontCameraId);
            }
        }
    }

    /// <summary>
    /// Obtains reference to image captured by capture image method.
    /// </summary>
    /// <returns>JSImageReference</returns>
    public async Task<JSImageReference?> CaptureImageAsync()
    {
        JSImageReference? imageReference = null;
        // A capture needs a started camera. When the guard fails, the method returns null without
        // calling JS.
        if (!Helpers.Try(() => Guard.IsTrue(IsStarted), null))
        {
            return imageReference;
        }

        try
        {
            // A new GUID names each image in the JS image cache. The flash setting defaults to
            // Auto when any part of the settings chain is null, and Auto is sent as "auto" while
            // every other value is sent as "off".
            string name = Guid.NewGuid().ToString();
            var flash = _appConfigurationService.EffectiveSettings?.AllowFlashWhenTakingImages?.EffectiveValue ??
                        CameraFlash.Auto;
            imageReference = await _jsCameraService.InvokeAsync<JSImageReference>(JSCaptureImageReferenceAsyncFunction,
                name, flash == CameraFlash.Auto ? "auto" : "off", _imageCacheService.JSImageCache);
        }
        catch (Exception ex)
        {
            Console.WriteLine("CaptureImageAsync: " + ex.Message);
            NotificationHelper.RaiseError(CameraNotificationCode.ErrorCapturingImage, context: ex);
        }

        return imageReference;
    }

    /// <summary>
    /// Adds captured image to the image cache
    /// and sends a message to let the Conversations text entry know that an image has been captured.
    /// </summary>
    /// <param name="imageReference">JS image reference</param>
    /// <param name="collectionId">collection id</param>
    /// <param name="serverCallId">server call id</param>
    /// <param name="location">geo location</param>
    /// <param name="forCV">true, if for computer vision</param>
    /// <param name="sourceImageId">source image id</param>
    public async Task AddImageAsync(JSImageReference? imageReference, string collectionId, string? serverCallId,
        GeoCoordinate? location, bool forCV, string? sourceImageId = null)
    {
        // A null reference, such as the one a failed capture returns, is ignored: nothing is
        // cached and no message is sent. When forCV is true the message type is ImageCaptured,
        // otherwise ImageCapturedForMessageText.
        if (imageReference != null)
        {
            await _imageCacheService.AddImageReferenceAsync(imageReference);

            // send message to Conversations so that it can display the image in the message text peek area
            MessengerService.Send(new ImageCaptureMessage(
                forCV
                    ? ImageCaptureMessageType.ImageCaptured
                    : ImageCaptureMessageType.ImageCapturedForMessageText, imageReference, collectionId, serverCallId,
                location, null, null, sourceImageId));
        }
    }

    /// <summary>
    /// Restarts on the element saved by the last StartCameraAsync call. Stopping first is needed
    /// because StartCameraAsync does nothing while IsStarted is true.
    /// </summary>
    public async Task SetSelectedCameraIdAsync(JSCameraInfo camera)
    {
        await StopCameraAsync();
        await StartCameraAsync(_videoElementReference, camera.Id);
    }

    /// <summary>
    /// Returns the cached list unless cameras were never fetched or force is true. On an exception
    /// it raises a notification and returns a new empty list, leaving _cameras as it was.
    /// </summary>
    public async Task<List<JSCameraInfo>> GetAvailableCamerasAsync(bool force = false)
    {
        try
        {
            if (!_gotCameras || force)
            {
                var cameras = await _jsCameraService.InvokeAsync<List<JSCameraInfo>>(JSGetAvailableCameras, Strings.Camera);
                // The old and new lists are each sorted by device id and compared element by
                // element. Only a difference leads to renaming, facing lookup, front and back
                // detection and the repair of the selected id below.
                if (!_cameras.OrderBy(c => c.DeviceId).SequenceEqual(cameras.OrderBy(c => c.DeviceId)))
                {
                    await UpdateCamerasAsync(cameras);
                    await GetFrontBackCamerasAsync();

                    // With no saved choice, the default is the back camera on iOS or Android and
                    // the front camera elsewhere, and a saved id that is no longer listed is
                    // cleared. Example: on Android with no saved id and no back camera found, the
                    // id is empty after this step and then becomes _cameras[0].Id.
                    if (string.IsNullOrEmpty(_selectedCameraId))
                    {
                        _selectedCameraId = _osInfoService.IsIOS || _osInfoService.IsAndroid ? _backCameraId! : _frontCameraId!;
                    }
                    else if (_cameras.Find(cam => cam.Id == _selectedCameraId) == null)
                    {
                        _selectedCameraId = string.Empty;
                    }

                    if (string.IsNullOrEmpty(_selectedCameraId) && _cameras.Count > 0)
                    {
                        _selectedCameraId = _cameras[0].Id;
                    }
                }

                // Marked done even when the list was unchanged, so later calls skip JS.
                _gotCameras = true;
            }

            return _cameras;
        }
        catch (Exception ex)
        {
            Console.WriteLine("GetAvailableCamerasAsync: " + ex.Message);
            NotificationHelper.RaiseError(CameraNotificationCode.ErrorGettingAvailableCameras, context: ex);
        }

        return [];
    }

    /// <summary>
    /// Starts recording the camera.
    /// </summary>
    public async Task StartRecordingAsync(string knowledgeCollectionId)
    {
        // Proceeds only when a recorder exists, no request is pending and a collection id is
        // given; otherwise the call does nothing. The value 500 is passed to the recorder's
        // StartAsync unchanged.
        if (_mediaRecorder != null && VideoRecordingRequestState == VideoRecordingRequestState.Idle &&
            !string.IsNullOrWhiteSpace(knowledgeCollectionId))
        {
            string? recordingId = await _mediaRecorder.StartAsync(500);
            if (!string.IsNullOrWhiteSpace(recordingId))
            {
                // Links the new recording to its collection so the recorder's event handlers can
                // route storage for it.
                _recordingKnowledgeCollectionIds[recordingId] = knowledgeCollectionId;
            }
        }
    }

    /// <summary>
    /// Stops recording the camera.
    /// </summary>
    public async Task StopRecordingAsync()
    {
        if (_mediaRecorder != null)
        {
            // Does nothing when no recorder was built.
            await _mediaRecorder.StopAsync();
        }
    }

    /// <summary>
    /// Gets the interpreted camera facing.
    /// </summary>
    /// <param name="id">camera id</param>
    /// <param name="name">user facing name</param>
    /// <returns>user, environment or unknown</returns>
    /// <remarks>
    /// Differs from getCapabilities().facingMode since it
    /// interprets the user-facing name as a better guide.
    /// </remarks>
    public async Task<string> GetCameraFacingAsync(string id, string name)
    {
        // Passes the id and name to the JS function and returns whatever string it yields.
        return await _jsCameraService.InvokeAsync<string>(JSGetCameraFacingAsyncFunction, id, name);
    }

    /// <summary>
    /// Starts the flashlight.
    /// </summary>
    public async Task StartFlashlightAsync()
    {
        try
        {
            // Acts only when the state would change. IsFlashlightEnabled is updated after the JS
            // call returns, so a call that throws leaves it as it was and only logs.
            if (IsStarted && IsFlashlightSupported && !IsFlashlightEnabled)
            {
                await _jsCameraService.InvokeVoidAsync(JSStartFlashlightAsyncFunction);
                IsFlashlightEnabled = true;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception in {MethodName}", nameof(StartFlashlightAsync));
        }
    }

    /// <summary>
    /// Stops the flashlight.
    /// </summary>
    public async Task StopFlashlightAsync()
    {
        try
        {
            if (IsStarted && IsFlashlightSupported && IsFlashlightEnabled)
            {
                await _jsCameraService.InvokeVoidAsync(JSStopFlashlightAsyncFunction);
                IsFlashlightEnabled = false;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception in {MethodName}", nameof(StopFlashlightAsync));
        }
    }

    private async Task CreateMediaRecorderAsync()
    {
        // Needs a started camera, the VideoRecording feature enabled and the recording store
        // available. It is called from both StartCameraAsync and the store message, and the
        // recorder is built by whichever call finds all three conditions true.
        var isVideoRecordingEnabled = IsStarted && await _appConfigurationService.IsEnabledAsync("VideoRecording");

        if (isVideoRecordingEnabled && _recordingBlobObjectStoreAvailable)
        {
            try
            {
                // Any earlier recorder is torn down before a new stream is requested, so the
                // handlers are not left attached to an old recorder.
                await DestroyMediaRecorderAsync();

                var result = await _jsCameraService.InvokeAsync<GetRecordingStreamResult>(JSGetRecordingStream);

                // Only a successful result that carries a stream leads to a recorder.
                if (result is { Success: true, JSRecordingStream: not null })
                {
                    _mediaRecorder = await _mediaRecorderService.CreateMediaRecorderAsync(result.JSRecordingStream);

                    if (_mediaRecorder != null)
                    {
                        // Handlers are attached only when the recorder service returned a
                        // recorder.
                        _mediaRecorder.IsRecordingActiveChanged += MediaRecorder_IsRecordingActiveChanged;
                        _mediaRecorder.RecordingRequestStateChanged += MediaRecorder_RecordingRequestStateChanged;
                        _mediaRecorder.RecordingBlobAvailable += MediaRecorder_RecordingBlobAvailable;
                    }
                    
                    IsVideoRecordingAvailable = true;
                }
                else
                {
                    _logger.LogError("Failed to retrieve the recording stream.");
                }
            }
            catch (JSException ex)
            {
                // Only JSException is caught here; other exceptions pass to the caller.
                _logger.LogError(ex, "Exception in {MethodName}", nameof(CreateMediaRecorderAsync));
            }
        }
    }

    /// <summary>
    /// Marks recording unavailable and tells JS that recording is inactive, then stops,
    /// unsubscribes and disposes the recorder. Clearing the map drops the collection ids of any
    /// recordings still in progress.
    /// </summary>
    private async Task DestroyMediaRecorderAsync()
    {
        IsVideoRecordingAvailable = false;
        await _jsCameraService.InvokeVoidAsync(JSSetIsRecordingActive, false);

        if (_mediaRecorder != null)
        {
            await _mediaRecorder.StopAsync();

            _mediaRecorder.IsRecordingActiveChanged -= MediaRecorder_IsRecordingActiveChanged;
            _mediaRecorder.RecordingRequestStateChanged -= MediaRecorder_RecordingRequestStateChanged;
            _mediaRecorder.RecordingBlobAvailable -= MediaRecorder_RecordingBlobAvailable;

            await _mediaRecorder.DisposeAsync();
            _mediaRecorder = null;
        }

        _recordingKnowledgeCollectionIds.Clear();
    }

    /// <summary>
    /// Stores a blob only when the id and URL are non-blank and the recording is still in the map.
    /// The store call is not awaited; its task is discarded.
    /// </summary>
    private void MediaRecorder_RecordingBlobAvailable(object? sender, RecordingBlobAvailableEventArgs e)
    {
        if (!string.IsNullOrWhiteSpace(e.RecordingId) && !string.IsNullOrWhiteSpace(e.RecordingBlobUrl) &&
             _recordingKnowledgeCollectionIds.TryGetValue(e.RecordingId, out var knowledgeCollectionId))
        {
            _ = _recordingBlobManagementService.StoreRecordingBlobAsync(e.RecordingId, e.RecordingBlobUrl);
        }
    }


    private void MediaRecorder_RecordingRequestStateChanged(object? sender, EventArgs e)
    {
        if (_mediaRecorder != null)
        {
            // Converts the recorder's own request state into this service's enum through
            // AutoMapper.
            VideoRecordingRequestState = _mapper.Map<VideoRecordingRequestState>(_mediaRecorder.RequestState);
        }
    }

    /// <summary>
    /// Copies the active flag into the property and into JS. Storage starts when a mapped recording
    /// becomes active with a non-blank collection id, and ends when a mapped recording stops.
    /// </summary>
    private async void MediaRecorder_IsRecordingActiveChanged(object? sender, IsRecordingActiveChangedEventArgs e)
    {
        IsVideoRecordingActive = e.IsRecordingActive;

        await _jsCameraService.InvokeVoidAsync(JSSetIsRecordingActive, IsVideoRecordingActive);

        if (!string.IsNullOrWhiteSpace(e.RecordingId) && e.IsRecordingActive &&
            _recordingKnowledgeCollectionIds.TryGetValue(e.RecordingId, out string? knowledgeCollectionId) &&
            !string.IsNullOrWhiteSpace(knowledgeCollectionId))
        {
            await _recordingBlobManagementService.StartRecordingBlobStorageAsync(e.RecordingId, knowledgeCollectionId,
                "");
        }

        if (!string.IsNullOrWhiteSpace(e.RecordingId) && !e.IsRecordingActive &&
            _recordingKnowledgeCollectionIds.TryGetValue(e.RecordingId, out string? knowledgeCollectionId2))
        {
            await _recordingBlobManagementService.EndRecordingBlobStorageAsync(e.RecordingId);
            // Removed after storage has ended. Because MediaRecorder_RecordingBlobAvailable checks
            // the map, a blob event for this id that arrives later is ignored.
            _recordingKnowledgeCollectionIds.Remove(e.RecordingId);
        }
    }

    private void RegisterEvents()
    {
        MessengerService.Register<LoginMessage>(this, HandleLoginMessage);
        MessengerService.Register<RecordingBlobObjectStoreMessage>(this, HandleRecordingBlobObjectStoreMessage);
    }

    /// <summary>
    /// Acts only on LoggedIn. Saved ids are read with empty defaults, so a user with no saved
    /// settings gets empty ids, which the next enumeration that sees a changed list replaces with
    /// defaults.
    /// </summary>
    private async void HandleLoginMessage(object o, LoginMessage loginMessage)
    {
        if (loginMessage.Type == LoginMessageType.LoggedIn)
        {
            try
            {
                _selectedCameraId = await _userSettingsService.GetAsync(SelectedCameraKey, "");
                _frontCameraId = await _userSettingsService.GetAsync(FrontCameraKey, "");
                _backCameraId = await _userSettingsService.GetAsync(BackCameraKey, "");
            }
            catch (Exception ex)
            {
                Console.WriteLine("HandleLoginMessage: " + ex.Message);
                NotificationHelper.RaiseError(CameraNotificationCode.ErrorGettingDefaultCamera, context: ex);
            }
        }
    }

    private async void HandleRecordingBlobObjectStoreMessage(object o, RecordingBlobObjectStoreMessage message)
    {
        // Only DbCreated is handled. It sets the store flag and tries recorder creation again,
        // which still needs a started camera.
        if (message.Type == RecordingBlobObjectStoreMessageType.DbCreated)
        {
            _recordingBlobObjectStoreAvailable = true;
            await CreateMediaRecorderAsync();
        }
    }

    /// <summary>
    /// Cameras whose id equals Strings.Camera are numbered from 1 through Strings.CameraXPartial in
    /// list order. Example: ids generic, X, generic become number 1, X, number 2. Each facing is
    /// queried from JS by device id and display name, and the modified list then replaces _cameras.
    /// </summary>
    private async Task UpdateCamerasAsync(List<JSCameraInfo> cameras)
    {
        var defaultCameraIdIndex = 1;
        foreach (var cam in cameras)
        {
            if (cam.Id == Strings.Camera)
            {
                cam.Id = string.Format(Strings.CameraXPartial, defaultCameraIdIndex++);
            }

            cam.Facing = await _jsCameraService.InvokeAsync<string>(JSGetCameraFacingAsyncFunction, cam.DeviceId,
                cam.DisplayName);
        }
        
        _cameras = cameras;
    }

    private async Task GetFrontBackCamerasAsync()
    {
        // JS answers first, and an empty or null answer falls back to GetFacingCameraId. If both
        // resolve to the same id, the back id is cleared so one camera is never both, and toggling
        // then stays disabled.
        _frontCameraId = await _jsCameraService.InvokeAsync<string?>(JSGetFrontCameraAsyncFunction);
        _backCameraId = await _jsCameraService.InvokeAsync<string?>(JSGetBackCameraAsyncFunction);

        // Sometimes one or both getFront/BackCameraAsync do
        // not return a value, in which case fall back to
        // manual detection by camera id or facing parameter.
        if (string.IsNullOrEmpty(_frontCameraId))
        {
            _frontCameraId = GetFacingCameraId("front");
        }

        if (string.IsNullOrEmpty(_backCameraId))
        {
            _backCameraId = GetFacingCameraId("back");
        }

        if (_backCameraId == _frontCameraId)
        {
            _backCameraId = string.Empty;
        }

        CanToggleFrontBackCamera = !string.IsNullOrEmpty(_frontCameraId) && !string.IsNullOrEmpty(_backCameraId);
    }

    /// <summary>
    /// The last camera whose Facing equals the argument wins, and a later camera whose id contains
    /// the word, ignoring case, and is shorter than the current result also replaces it. Example
    /// for "back": ids "Back Wide" and "back" with other facings give "back". Returns "" when
    /// nothing matches.
    /// </summary>
    private string GetFacingCameraId(string facing)
    {
        string result = "";
        foreach (var cam in _cameras)
        {
            // Preferentially match on facing, but use a camera id heuristic
            // to approximate the selection when facing doesn't match.
            if (cam.Facing == facing || (cam.Id.Contains(facing, StringComparison.InvariantCultureIgnoreCase)
                                         && (cam.Id.Length < result.Length || result.Length == 0)))
            {
                result = cam.Id;
            }
        }

        return result;
    }

    /// <summary>
    /// Returns false without calling JS when the camera is not started, and returns false after
    /// logging when JS throws.
    /// </summary>
    private async Task<bool> GetIsFlashlightSupportedAsync()
    {
        try
        {
            if (IsStarted)
            {
                return await _jsCameraService.InvokeAsync<bool>(JSIsFlashlightSupportedFunction);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception in {MethodName}", nameof(GetIsFlashlightSupportedAsync));
        }

        return false;
    }
    
    /// <summary>
    /// Shape of the value returned by the JS getRecordingStream function through interop. A
    /// recorder is built only when Success is true and the stream reference is set.
    /// </summary>
    internal record GetRecordingStreamResult(bool Success, IJSObjectReference? JSRecordingStream);
}
