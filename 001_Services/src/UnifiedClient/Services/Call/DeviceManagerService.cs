/*
 * Tracks the cameras, microphones and speakers exposed by a call client's device manager, saves
 * the user's choices in user settings and reapplies them when devices change.
 * InitializeCallClientAsync must run first: it attaches to the client's events and loads the audio
 * lists. Until then, the permission, preview, selection and camera calls do nothing or return
 * empty results. Camera state is built lazily by GetCamerasAsync, which asks for video permission,
 * tags each camera with a facing through the camera service, picks front, back and selected
 * cameras, and raises notifications. Audio lists are observable properties refreshed from
 * device-manager events, and a saved device name is pushed back to the client when it differs from
 * the client's current choice.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.CommunicationsApi.ACS.RazorLib;
using Azure.Communication;

using ICallClient = Selrodex.CommunicationsApi.ACS.RazorLib.ICallClient;
using RazorLib = Selrodex.CommunicationsApi.ACS.RazorLib;
using VideoDeviceInfo = Selrodex.UnifiedClient.Services.Models.Call.VideoDeviceInfo;
using AudioDeviceInfo = Selrodex.UnifiedClient.Services.Models.Call.AudioDeviceInfo;
using Selrodex.UnifiedClient.Utility;

namespace Selrodex.UnifiedClient.Services.Call;

public partial class DeviceManagerService : ServiceBase<DeviceManagerNotificationCode>, IDeviceManagerService
{
    /// <summary>
    /// Copied from the call client during InitializeCallClientAsync; nothing in this class updates
    /// it afterwards.
    /// </summary>
    [ObservableProperty]
    private bool isSpeakerSelectionAvailable;

    /// <summary>
    /// The audio lists are replaced with new instances rather than changed in place, on
    /// initialization and on every audio devices update, so bound views see a new value.
    /// </summary>
    [ObservableProperty]
    private List<AudioDeviceInfo> microphones = new List<AudioDeviceInfo>();

    [ObservableProperty]
    private List<AudioDeviceInfo> speakers = new List<AudioDeviceInfo>();

    /// <summary>
    /// True only when both a front and a back camera exist and the selected camera is one of them;
    /// recomputed after each camera list refresh and each camera selection.
    /// </summary>
    [ObservableProperty]
    private bool canToggleFrontBackCamera;

    [ObservableProperty]
    private bool isFrontCameraSelected;

    [ObservableProperty]
    private AudioDeviceInfo? selectedMicrophone;

    [ObservableProperty]
    private AudioDeviceInfo? selectedSpeaker;

    /// <summary>
    /// Settings keys for saved devices; every value stored under them is a device Name, never an
    /// Id.
    /// </summary>
    private const string DeviceManagerSelectedCameraKey = "DeviceManagerSelectedCamera";
    private const string DeviceManagerFrontCameraKey = "DeviceManagerFrontCamera";
    private const string DeviceManagerBackCameraKey = "DeviceManagerBackCamera";
    private const string DeviceManagerSelectedMicrophoneKey = "DeviceManagerSelectedMicrophone";
    private const string DeviceManagerSelectedSpeakerKey = "DeviceManagerSelectedSpeaker";

    private readonly IUserSettingsService _userSettingsService;
    private readonly ICameraService _cameraService;
    private readonly IOSInfoService _osInfoService;
    private readonly IMapper _mapper;
    private readonly ILogger? _logger;

    /// <summary>
    /// Set by InitializeCallClientAsync and cleared by CleanupCallClient; while it is null most
    /// methods quietly do nothing.
    /// </summary>
    private ICallClient? _acsCallClient;
    /// <summary>
    /// Cached camera list; GetCamerasAsync rebuilds it only when it is empty or a refresh is
    /// forced, and SelectCameraAsync accepts only cameras whose name appears in it.
    /// </summary>
    private List<VideoDeviceInfo> _cameras = new List<VideoDeviceInfo>();
    private VideoDeviceInfo? _selectedCamera;

    /// <summary>
    /// Preferred front and back cameras, taken from saved names or else the shortest-named camera
    /// of each facing.
    /// </summary>
    private VideoDeviceInfo? _frontCamera;
    private VideoDeviceInfo? _backCamera;

    /// <summary>
    /// Latched once video permission is granted; while false, GetCamerasAsync asks again on every
    /// call and video device events are ignored.
    /// </summary>
    private bool _gotVideoPermission;

    /// <summary>
    /// Each semaphore admits one caller at a time; GetSelectedCameraAsync holds its own while
    /// calling GetCamerasAsync, which takes the other, always in that order.
    /// </summary>
    SemaphoreSlim _getCamerasSemaphore = new SemaphoreSlim(1, 1);
    SemaphoreSlim _getSelectedCameraSemaphore = new SemaphoreSlim(1, 1);

    public DeviceManagerService(
        IBaseServices baseServices,
        IUserSettingsService userSettingsService,
        ICameraService cameraService,
        IOSInfoService osInfoService,
        IMapper mapper,
        ILogger<DeviceManagerService> logger
        ) : base(baseServices)
    {
        _userSettingsService = userSettingsService;
        _cameraService = cameraService;
        _osInfoService = osInfoService;
        _mapper = mapper;
        _logger = logger;
    }

    /// <summary>
    /// Returns (audio granted, video granted); with no call client it reports neither and asks
    /// nothing.
    /// </summary>
    public async Task<(bool, bool)> AskDevicePermissionsAsync(bool audio, bool video)
    {
        if (_acsCallClient != null)
        {
            var result = await _acsCallClient.DeviceManager.AskDevicePermissionsAsync(audio, video);
            return (result.Audio, result.Video);
        }
        return (false, false);
    }

    /// <summary>
    /// Builds an unmirrored, cropped preview of the given camera; returns null with no call client
    /// or when the client yields no stream.
    /// </summary>
    public async Task<ILocalCameraPreview?> CreateLocalCameraPreviewAsync(VideoDeviceInfo camera)
    {
        if (_acsCallClient != null) {
            var videoStreamPreview = await _acsCallClient.DeviceManager.CreateLocalVideoStreamPreviewAsync(_mapper.Map<RazorLib.VideoDeviceInfo>(camera), new RazorLib.CreateViewOptions {
                IsMirrored = false,
                ScalingMode = RazorLib.ScalingMode.Crop
           });
            if(videoStreamPreview != null) {
                return new LocalCameraPreview(_mapper, videoStreamPreview);
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the cached list unless it is empty or force is set; a refresh that produces an equal
    /// sequence keeps the cache and raises no notifications.
    /// </summary>
    public async Task<List<VideoDeviceInfo>> GetCamerasAsync(bool force = false)
    {
        await _getCamerasSemaphore.WaitAsync();
        try {

        // Once granted, permission is never requested again; a denial leaves the flag false, so
        // the next call asks again.
        if (!_gotVideoPermission) {
            var permissions = await AskDevicePermissionsAsync(false, true);
            _gotVideoPermission = permissions.Item2;
            if (_gotVideoPermission) {
                //The honoring of the new permissions may not be immediate.
                await Task.Delay(200);
            }
        }

        // Without permission or a call client, the existing cache, possibly empty, is returned
        // unchanged.
        if (_gotVideoPermission && _acsCallClient != null && (_cameras.Count == 0 || force)) {
            var newCameras = _acsCallClient.DeviceManager.VideoDevices.Select(x => _mapper.Map<VideoDeviceInfo>(x)).ToList();
            // This mutates newCameras, dropping entries with empty ids and filling in each Facing,
            // so the comparison below sees the tagged list.
            await GetFrontBackCamerasAsync(newCameras);

            if(!newCameras.SequenceEqual(_cameras)) {
                _cameras = newCameras;

                // With no saved name, iOS and Android default to the back camera and other
                // platforms to the front camera; a saved name that matches nothing leaves null and
                // falls to the fallback below.
                var selectedCameraName = await _userSettingsService.GetAsync(DeviceManagerSelectedCameraKey, "");
                if (string.IsNullOrEmpty(selectedCameraName)) {
                    _selectedCamera = _osInfoService.IsIOS || _osInfoService.IsAndroid ? _backCamera : _frontCamera;
                }
                else {
                    _selectedCamera = newCameras.FirstOrDefault(c => c.Name == selectedCameraName);
                }
                // Fallback is the first camera, or null when the list is empty.
                if (_selectedCamera == null || _selectedCamera == default(VideoDeviceInfo)) {
                    _selectedCamera = _cameras.Count > 0 ? _cameras[0] : null;
                }
                IsFrontCameraSelected = _selectedCamera != null && _selectedCamera == _frontCamera;
                CanToggleFrontBackCamera = _frontCamera.HasValue && _backCamera.HasValue && (_selectedCamera == _frontCamera || _selectedCamera == _backCamera);

                LogCameras();

                // Both notifications fire only when the list actually changed.
                NotificationHelper.RaiseInfo(DeviceManagerNotificationCode.CamerasChanged);
                NotificationHelper.RaiseInfo(DeviceManagerNotificationCode.SelectedCameraChanged);
            }
        }

        }
        finally {
            _getCamerasSemaphore.Release();
        }

        // Read after the semaphore is released; callers receive the field's current list instance.
        return _cameras;
    }

    /// <summary>
    /// Scans cameras only if nothing is selected yet; the scan can still leave the selection null,
    /// for example without permission or with no cameras.
    /// </summary>
    public async Task<VideoDeviceInfo?> GetSelectedCameraAsync()
    {
        await _getSelectedCameraSemaphore.WaitAsync();
        try {

        if (_selectedCamera == null) {
            await GetCamerasAsync();
        }

        }
        finally {
            _getSelectedCameraSemaphore.Release();
        }

        return _selectedCamera;
    }

    /// <summary>
    /// Walks the list backwards so RemoveAt does not shift indexes still to be visited.
    /// </summary>
    private async Task GetFrontBackCamerasAsync(List<VideoDeviceInfo> cameras)
    {
        if (_acsCallClient != null) {
            _frontCamera = null;
            _backCamera = null;
            var frontCameraId = await _userSettingsService.GetAsync(DeviceManagerFrontCameraKey, "");
            var backCameraId = await _userSettingsService.GetAsync(DeviceManagerBackCameraKey, "");

            for (int i = cameras.Count - 1; i >= 0; i--) {
                VideoDeviceInfo camera = cameras[i];

                var id = camera.Id;
                // Strips the seven-character "camera:" prefix and trims, so "camera: 3 " becomes
                // "3"; an id that is empty after this drops the camera.
                if (id.StartsWith("camera:")) {
                    id = id.Substring(7, id.Length - 7).Trim();
                }
                if (string.IsNullOrEmpty(id)) {
                    cameras.RemoveAt(i);
                }
                else {
                    // VideoDeviceInfo is a value type, so the facing set on this copy only reaches
                    // the list through the cameras[i] assignment below.
                    camera.Facing = await _cameraService.GetCameraFacingAsync(id, camera.Name);
                    // Saved names win; if several cameras match, the one with the lowest index is
                    // kept because the loop runs backwards.
                    if (camera.Facing == "front" && camera.Name == frontCameraId) {
                        _frontCamera = camera;
                    }
                    if (camera.Facing == "back" && camera.Name == backCameraId) {
                        _backCamera = camera;
                    }
                    cameras[i] = camera;
                }
            }

            // Without a saved match, fall back to the shortest-named camera of that facing.
            if (_frontCamera == null) {
                _frontCamera = GetFacingCamera(cameras, "front");
            }
            if (_backCamera == null) {
                _backCamera = GetFacingCamera(cameras, "back");
            }

            // When both slots hold the same camera, one is cleared: iOS and Android keep it as the
            // back camera, other platforms as the front camera.
            if (_backCamera == _frontCamera) {
                if (_osInfoService.IsIOS || _osInfoService.IsAndroid) {
                    _frontCamera = null;
                }
                else {
                    _backCamera = null;
                }
            }
        }
    }

    /// <summary>
    /// Switches to the back camera when the selection is front or null, otherwise to the front
    /// camera; does nothing unless CanToggleFrontBackCamera is true.
    /// </summary>
    public async Task ToggleFrontBackCameraAsync()
    {
        if (CanToggleFrontBackCamera) {
            var camera = _selectedCamera == null || _selectedCamera == _frontCamera ? _backCamera : _frontCamera;
            await SelectCameraAsync(camera);
        }
    }

    /// <summary>
    /// Only a camera whose name is in the cached list is accepted. Any other value, including null,
    /// clears the selection and saves an empty name. A front or back facing also makes the camera
    /// the preferred one for that facing and saves that choice.
    /// </summary>
    public async Task SelectCameraAsync(VideoDeviceInfo? cameraDevice)
    {
        if (cameraDevice != _selectedCamera) {
            if (cameraDevice != null && _cameras.Any(x=>x.Name == cameraDevice.Value.Name)) {
                _selectedCamera = cameraDevice;
                await _userSettingsService.SetAsync(DeviceManagerSelectedCameraKey, cameraDevice.Value.Name);
                if (cameraDevice.Value.Facing == "front") {
                    await _userSettingsService.SetAsync(DeviceManagerFrontCameraKey, cameraDevice.Value.Name);
                    _frontCamera = cameraDevice;
                }
                else if (cameraDevice.Value.Facing == "back") {
                    await _userSettingsService.SetAsync(DeviceManagerBackCameraKey, cameraDevice.Value.Name);
                    _backCamera = cameraDevice;
                }
            }
            else {
                _selectedCamera = null;
                await _userSettingsService.SetAsync(DeviceManagerSelectedCameraKey, "");
            }
            // Same derivation as in GetCamerasAsync, so the two flags stay consistent whichever
            // path changed the selection.
            IsFrontCameraSelected = _selectedCamera != null && _selectedCamera == _frontCamera;
            CanToggleFrontBackCamera = _frontCamera.HasValue && _backCamera.HasValue && (_selectedCamera == _frontCamera || _selectedCamera == _backCamera);

            LogCameras();

            NotificationHelper.RaiseInfo(DeviceManagerNotificationCode.SelectedCameraChanged);
        }
    }

    /// <summary>
    /// Passes the device to the client and then saves its name; a null device or a missing client
    /// is ignored. SelectedMicrophone is not set here; DeviceManager_SelectedMicrophoneChanged sets
    /// it.
    /// </summary>
    public async Task SelectMicrophoneAsync(AudioDeviceInfo? microphoneDevice)
    {
        if (_acsCallClient != null && microphoneDevice.HasValue) {
            await _acsCallClient.DeviceManager.SelectMicrophoneAsync(_mapper.Map<RazorLib.AudioDeviceInfo>(microphoneDevice));
            await _userSettingsService.SetAsync(DeviceManagerSelectedMicrophoneKey, microphoneDevice.Value.Name);
        }
    }

    public async Task SelectSpeakerAsync(AudioDeviceInfo? speakerDevice)
    {
        if(_acsCallClient != null && speakerDevice.HasValue) {
            await _acsCallClient.DeviceManager.SelectSpeakerAsync(_mapper.Map<RazorLib.AudioDeviceInfo>(speakerDevice));
            await _userSettingsService.SetAsync(DeviceManagerSelectedSpeakerKey, speakerDevice.Value.Name);
        }
    }

    /// <summary>
    /// Detaches from any previous client first so handlers are not attached twice, then subscribes,
    /// loads the audio lists and reapplies saved audio choices. Camera state is left as it was.
    /// </summary>
    public async Task InitializeCallClientAsync(ICallClient acsCallClient)
    {
        CleanupCallClient();
        _acsCallClient = acsCallClient;

        _acsCallClient.DisposeStarted += AcsCallClient_DisposeStarted;
        _acsCallClient.DeviceManager.VideoDevicesUpdated += DeviceManager_VideoDevicesUpdated;
        _acsCallClient.DeviceManager.AudioDevicesUpdated += DeviceManager_AudioDevicesUpdated;
        _acsCallClient.DeviceManager.SelectedMicrophoneChanged += DeviceManager_SelectedMicrophoneChanged;
        _acsCallClient.DeviceManager.SelectedSpeakerChanged += DeviceManager_SelectedSpeakerChanged;
        
        IsSpeakerSelectionAvailable = _acsCallClient.DeviceManager.IsSpeakerSelectionAvailable;

        Microphones = _acsCallClient.DeviceManager.Microphones.Select(_mapper.Map<AudioDeviceInfo>).ToList();
        Speakers = _acsCallClient.DeviceManager.Speakers.Select(_mapper.Map<AudioDeviceInfo>).ToList();

        await RetrieveUserSettingsAndSelectAudioDevicesAsync();
    }

    /// <summary>
    /// Mirrors the client's current microphone into the observable property.
    /// </summary>
    private void DeviceManager_SelectedMicrophoneChanged(object? sender, EventArgs e)
    {
        if (_acsCallClient != null) {
            SelectedMicrophone = _mapper.Map<AudioDeviceInfo>(_acsCallClient.DeviceManager.SelectedMicrophone);
        }
    }

    private void DeviceManager_SelectedSpeakerChanged(object? sender, EventArgs e)
    {
        if (_acsCallClient != null) {
            SelectedSpeaker = _mapper.Map<AudioDeviceInfo>(_acsCallClient.DeviceManager.SelectedSpeaker);
        }
    }

    /// <summary>
    /// Reapplies saved choices on a thread-pool task that is not awaited, so the handler returns at
    /// once.
    /// </summary>
    private void DeviceManager_AudioDevicesUpdated(object? sender, AudioDevicesUpdatedEventArgs e)
    {
        if (_acsCallClient != null) {
            Microphones = _acsCallClient.DeviceManager.Microphones.Select(_mapper.Map<AudioDeviceInfo>).ToList();
            Speakers = _acsCallClient.DeviceManager.Speakers.Select(_mapper.Map<AudioDeviceInfo>).ToList();
            Task.Run(RetrieveUserSettingsAndSelectAudioDevicesAsync);
        }
    }

    /// <summary>
    /// For the microphone and then the speaker, a saved name that is not blank, is present in the
    /// current list and differs from the client's choice is pushed to the client; otherwise the
    /// client's choice is copied into the property.
    /// </summary>
    private async Task RetrieveUserSettingsAndSelectAudioDevicesAsync()
    {
        if (_acsCallClient != null) {
            var acsSelectedMicrophone = _mapper.Map<AudioDeviceInfo>(_acsCallClient.DeviceManager.SelectedMicrophone);
            var userSelectedMicrophoneName = await _userSettingsService.GetAsync(DeviceManagerSelectedMicrophoneKey, "");
            if (!string.IsNullOrWhiteSpace(userSelectedMicrophoneName) && Microphones.Any(x => x.Name == userSelectedMicrophoneName) && userSelectedMicrophoneName != acsSelectedMicrophone.Name) {
                var device = Microphones.FirstOrDefault(c => c.Name == userSelectedMicrophoneName);
                await SelectMicrophoneAsync(device);
            }
            else {
                SelectedMicrophone = acsSelectedMicrophone;
            }

            var acsSelectedSpeaker = _mapper.Map<AudioDeviceInfo>(_acsCallClient.DeviceManager.SelectedSpeaker);
            var userSelectedSpeakerName = await _userSettingsService.GetAsync(DeviceManagerSelectedSpeakerKey, "");
            if (!string.IsNullOrWhiteSpace(userSelectedSpeakerName) && Speakers.Any(x => x.Name == userSelectedSpeakerName) && userSelectedSpeakerName != acsSelectedSpeaker.Name) {
                var device = Speakers.FirstOrDefault(c => c.Name == userSelectedSpeakerName);
                await SelectSpeakerAsync(device);
            }
            else {
                SelectedSpeaker = acsSelectedSpeaker;
            }
        }
    }

    /// <summary>
    /// Event handlers must return void, so this awaits inside; it forces a rescan only after
    /// permission was granted.
    /// </summary>
    private async void DeviceManager_VideoDevicesUpdated(object? sender, VideoDevicesUpdatedEventArgs e)
    {
        if (_gotVideoPermission) {
            await GetCamerasAsync(true);
        }
    }

    /// <summary>
    /// Returns the camera of the given facing with the shortest name, keeping the earlier one on
    /// ties, or null when none matches; for names "Front Camera" and "Front", "Front" is returned.
    /// </summary>
    private VideoDeviceInfo? GetFacingCamera(List<VideoDeviceInfo> cameras, string facing)
    {
        VideoDeviceInfo? camera = null;
        foreach (var cam in cameras) {
            if (cam.Facing == facing) {
                if (camera != null && cam.Name.Length >= camera.Value.Name.Length) {
                    //Favor cameras with name lengths less than the minimum.
                }
                else {
                    camera = cam;
                }
            }
        }
        return camera;
    }

    /// <summary>
    /// Runs when the client starts disposing, so no handler stays attached to it.
    /// </summary>
    private void AcsCallClient_DisposeStarted(object? sender, EventArgs e)
    {
        CleanupCallClient();
    }

    /// <summary>
    /// Removes every handler added in InitializeCallClientAsync and forgets the client; does
    /// nothing when no client is set.
    /// </summary>
    private void CleanupCallClient()
    {
        if (_acsCallClient != null) {
            _acsCallClient.DisposeStarted -= AcsCallClient_DisposeStarted;
            _acsCallClient.DeviceManager.VideoDevicesUpdated -= DeviceManager_VideoDevicesUpdated;
            _acsCallClient.DeviceManager.AudioDevicesUpdated -= DeviceManager_AudioDevicesUpdated;
            _acsCallClient.DeviceManager.SelectedMicrophoneChanged -= DeviceManager_SelectedMicrophoneChanged;
            _acsCallClient.DeviceManager.SelectedSpeakerChanged -= DeviceManager_SelectedSpeakerChanged;

            _acsCallClient = null;
        }
    }

    /// <summary>
    /// Logs the two flags, then one row per camera: '*' marks the selected camera, the next column
    /// shows F or B when it is the chosen front or back camera, and the third shows its reported
    /// facing, followed by Id and Name.
    /// </summary>
    private void LogCameras()
    {
        _logger?.LogInformation($"Device Manager Cameras: {CanToggleFrontBackCamera} {IsFrontCameraSelected}");
        foreach (var camera in _cameras) {
            var cameraSelected = camera == _selectedCamera ? '*' : ' ';
            var cameraFacing = _frontCamera.HasValue && camera == _frontCamera.Value ? 'F' : _backCamera.HasValue && camera == _backCamera.Value ? 'B' : ' ';
            var cameraPreferred = camera.Facing == "front" ? 'F' : camera.Facing == "back" ? 'B' : ' ';
            _logger?.LogInformation($"   |{cameraSelected}|{cameraFacing}|{cameraPreferred}|{camera.Id}|{camera.Name}|");
        }
    }
}
