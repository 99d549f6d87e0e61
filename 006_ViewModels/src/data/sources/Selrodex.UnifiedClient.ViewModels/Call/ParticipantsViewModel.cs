/*
 * Builds and maintains the list of call tiles (ParticipantStreamInfo) shown in a call. There is
 * one tile per local or remote camera stream, per screen share and per spotlighted image, and this
 * class also handles pinning, scaling, snapshots and remote capture for those tiles. The
 * constructor subscribes to property callbacks on the call, spotlight-image and app-configuration
 * services, and nearly every participant-related change leads to HandleParticipantsChanged. That
 * method rebuilds the whole list from the services while carrying over aspect ratios, scaling
 * modes and the fullscreen tile. Video stream and pan/zoom view models are cached in string-keyed
 * dictionaries so that rebuilt tiles reuse them, and the caches are cleared when the call ends.
 * The snapshot methods share the TakingSnapShot flag and the remote-capture fields with the
 * messenger handlers, which arm a snapshot for a remote user that TakeSnapShotAsync then consumes
 * and resets.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Services.Services.Call;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Selrodex.UnifiedClient.Services.Call;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.Services.Models.Contacts;
using CallState = Selrodex.UnifiedClient.ViewModels.Models.Call.CallState;
using ScalingMode = Selrodex.UnifiedClient.ViewModels.Models.Call.ScalingMode;
using MediaStreamType = Selrodex.UnifiedClient.Services.Models.Call.MediaStreamType;
using LocalRecordingParticipantInfo = Selrodex.UnifiedClient.ViewModels.Models.Call.LocalRecordingParticipantInfo;
using LocalRecordingParticipantRequestState = Selrodex.UnifiedClient.ViewModels.Models.Call.LocalRecordingParticipantRequestState;
using Selrodex.UnifiedClient.Services.Models.Camera;
using Microsoft.JSInterop;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Utility.Extensions;

namespace Selrodex.UnifiedClient.ViewModels.Call;

public partial class ParticipantsViewModel : ViewModelBase<ParticipantsCodeDM>, IParticipantsViewModel
{
    /// <summary>
    /// Generated observable CallState, set from the service's call state through the mapper in
    /// HandleCallStateChanged.
    /// </summary>
    [ObservableProperty]
    private CallState callState;

    /// <summary>
    /// True when the call is a Teams meeting or a group call; recomputed by UpdateIsMeetingState.
    /// </summary>
    [ObservableProperty]
    private bool isMeeting;

    /// <summary>
    /// Set when a RemoteImageCaptureRequested message is accepted; while true, TakeSnapShotAsync
    /// uses the stored remote stream type, and its finally block always resets this to false.
    /// </summary>
    [ObservableProperty]
    private bool takeSnapshotForRemoteUser;

    /// <summary>
    /// Raised only by a PromptingForLocation remote capture message arriving during a snapshot;
    /// cleared in the finally block of TakeSnapShotAsync.
    /// </summary>
    [ObservableProperty]
    private bool remoteSnapshotPromptingForLocation;

    /// <summary>
    /// Re-entry guard shared by both snapshot methods: each does no work while this is true, and
    /// each clears it in its finally block.
    /// </summary>
    [ObservableProperty]
    private bool takingSnapShot;

    /// <summary>
    /// True when the active call's context is a KnowledgeCollectionContext with a non-empty
    /// CollectionId; refreshed whenever CommandsNotifyCanExecuteChanged runs.
    /// </summary>
    [ObservableProperty]
    private bool isCallInCollection;

    /// <summary>
    /// Mirrors the effective VideoClipsEnabled setting; it is false when the settings object, the
    /// setting or its value is null.
    /// </summary>
    [ObservableProperty]
    private bool isVideoClipsAppSettingEnabled;

    /// <summary>
    /// Mirrors the effective FlashlightEnabled setting, with the same false fallback as the video
    /// clips flag.
    /// </summary>
    [ObservableProperty]
    private bool isFlashlightAppSettingEnabled;

    /// <summary>
    /// The tile list that views bind to. HandleParticipantsChanged clears the old instance and then
    /// assigns a new list, so the generated setter raises a change.
    /// </summary>
    [ObservableProperty]
    private List<ParticipantStreamInfo> participantStreamInfos = new List<ParticipantStreamInfo>();

    /// <summary>
    /// Generated AnnotationsViewModel property; the constructor assigns it, and all annotations are
    /// removed when the call stops being active.
    /// </summary>
    [ObservableProperty]
    public IAnnotationsViewModel annotationsViewModel;

    private readonly ICallService _callService;
    private readonly IContactsServiceSingleton _contactsService;
    private readonly IKnowledgeCollectionService _knowledgeCollectionService;

    private readonly IImageService _imageService;
    private readonly IImageCacheService _imageCacheService;

    private readonly ISpotlightImageService _spotlightImageService;
    private readonly ICameraService _cameraService;
    private readonly ILocationService _locationService;
    private readonly IRemoteCaptureService _remoteCaptureService;
    private readonly IStreamPanZoomService _streamPanZoomService;
    private readonly IMessengerService _messengerService;
    private readonly IDeviceManagerService _deviceManagerService;
    private readonly IAppConfigurationService _appConfigurationService;
    private readonly ILayoutModel _layoutModel;

    private readonly IMapper _mapper;
    /// <summary>
    /// Locally pinned participant. Only its Id is compared when mapping tiles, and it is reset by
    /// StopPin or when the call ends.
    /// </summary>
    private SpotlightedParticipant? _pinnedParticipant;

    public bool IsTeamsMeeting => _callService.IsTeamsMeeting;

    public bool IsSpotlightImageInCallRecordingFeatureSet => _spotlightImageService.IsSpotlightImageInCallRecordingFeatureSet;

    /// <summary>
    /// Tile shown fullscreen. The setter raises the changing and changed notifications itself and
    /// keeps the layout model's IsFullScreen in step: non-null means fullscreen.
    /// </summary>
    public ParticipantStreamInfo? FullscreenParticipantStreamInfo
    {
        get => fullscreenParticipantStreamInfo;
        set
        {
            OnPropertyChanging();
            fullscreenParticipantStreamInfo = value;
            OnPropertyChanged();
            _layoutModel.IsFullScreen = fullscreenParticipantStreamInfo is not null;
        }
    }

    /// <summary>
    /// This and the computed lists below scan ParticipantStreamInfos on each access, so they always
    /// reflect the latest rebuild.
    /// </summary>
    public ParticipantStreamInfo? LocalParticipantStream => ParticipantStreamInfos.FirstOrDefault(x => x.IsLocal && !x.IsScreenShare);

    public ParticipantStreamInfo? PinnedStream => ParticipantStreamInfos.FirstOrDefault(x => x.IsPinned);

    /// <summary>
    /// Only IsLocal is tested, so remote screen shares and spotlighted images owned by remote users
    /// are included here too.
    /// </summary>
    public List<ParticipantStreamInfo> RemoteParticipantStreams => ParticipantStreamInfos.FindAll(x => !x.IsLocal);

    public ParticipantStreamInfo? ScreenShareStream => ParticipantStreamInfos.FirstOrDefault(x => x.IsScreenShare);

    public List<ParticipantStreamInfo> SpotlightedStreams => ParticipantStreamInfos.FindAll(x => x.IsSpotlighted);

    /// <summary>
    /// Tiles built by MapSpotlightedImageParticipantStreams; read before each rebuild so that their
    /// scaling modes can be carried over.
    /// </summary>
    private List<ParticipantStreamInfo> SpotlightedImages => ParticipantStreamInfos.FindAll(x => x.IsSpotlightedImage);

    public bool CanToggleFrontBackCamera => _deviceManagerService.CanToggleFrontBackCamera;

    public bool IsFrontCameraSelected => _deviceManagerService.IsFrontCameraSelected;

    /// <summary>
    /// Pending stream initialization requests. There is at most one per Priority value, and the
    /// list is kept sorted with the lowest Priority first.
    /// </summary>
    private readonly List<RemoteVideoStreamInitializationRequest> _remoteVideoStreamInitializationRequests = new List<RemoteVideoStreamInitializationRequest>();
    /// <summary>
    /// Cache keyed by "{userId}-{streamId}" for remote streams, and by "local" or
    /// "localScreenShare" for local ones; an entry is replaced when its stream changes.
    /// </summary>
    private readonly Dictionary<string, VideoStreamViewModel> _videoStreamViewModels = new Dictionary<string, VideoStreamViewModel>();
    /// <summary>
    /// Cache keyed by "{mediaStreamType}-{participantId}"; its view models are disposed and removed
    /// when the call ends.
    /// </summary>
    private readonly Dictionary<string, StreamPanZoomViewModel> _streamPanZoomViewModels = new Dictionary<string, StreamPanZoomViewModel>();
    private ParticipantStreamInfo? fullscreenParticipantStreamInfo;
    /// <summary>
    /// Id of the remote capture request being served. It is copied into every ImageCaptureMessage
    /// the snapshot sends and reset to null afterwards.
    /// </summary>
    private string? _remoteCaptureUuid;
    /// <summary>
    /// Stream type asked for by the remote user; used in place of the tile's own stream type while
    /// TakeSnapshotForRemoteUser is set.
    /// </summary>
    private MediaStreamType _snapshotForRemoteUserStreamType;

    /// <summary>
    /// Per-user choice stored by SetUseRemoteCaptureForUser; a missing entry counts as true.
    /// Cleared when the call ends.
    /// </summary>
    private ConcurrentDictionary<string, bool> _useRemoteCapture = new ConcurrentDictionary<string, bool>();

    public ParticipantsViewModel(
        ICallService callService,
        IContactsServiceSingleton contactsService,
        IKnowledgeCollectionService knowledgeCollectionService,
        IImageService imageService,
        IImageCacheService imageCacheService,
        ISpotlightImageService spotlightImageService,
        ICameraService cameraService,
        ILocationService locationService,
        IMessengerService messengerService,
        IRemoteCaptureService remoteCaptureService,
        IStreamPanZoomService streamPanZoomService,
        IDeviceManagerService deviceManagerService,
        IAppConfigurationService appConfigurationService,
        IAnnotationsViewModel annotationsViewModel,
        ILayoutModel layoutModel,
        IMapper mapper)
    {
        _callService = callService;
        _contactsService = contactsService;
        _knowledgeCollectionService = knowledgeCollectionService;
        _imageService = imageService;
        _imageCacheService = imageCacheService;
        _spotlightImageService = spotlightImageService;
        _cameraService = cameraService;
        _locationService = locationService;
        _remoteCaptureService = remoteCaptureService;
        _streamPanZoomService = streamPanZoomService;
        _messengerService = messengerService;
        _deviceManagerService = deviceManagerService;
        _appConfigurationService = appConfigurationService;
        AnnotationsViewModel = annotationsViewModel;
        _layoutModel = layoutModel;
        _mapper = mapper;

        // Call service property callbacks. Most participant-related properties route to
        // HandleParticipantsChanged, which rebuilds the full tile list on each change.
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.IsCallActive), HandleIsCallActiveChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.IsGroupCall), HandleIsGroupCallChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.CallState), HandleCallStateChanged);
        // ActiveCallInfo changes refresh the pin commands' CanExecute and the IsCallInCollection
        // flag.
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.ActiveCallInfo), CommandsNotifyCanExecuteChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.DisplayName), HandleParticipantsChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.IsMuted), HandleParticipantsChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.LocalRecordingParticipants), HandleParticipantsChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.LocalVideoStream), HandleParticipantsChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.LocalScreenShareVideoStream), HandleParticipantsChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.RemoteParticipantInfos), HandleParticipantsChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.SpotlightedParticipants), HandleParticipantsChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.DominantSpeakers), HandleParticipantsChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.IsTeamsMeeting), UpdateIsMeetingState);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.ParticipantControlCapabilities), HandleParticipantsChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.FlashlightEnabledStates), HandleParticipantsChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.LocalVideoStreamInfo), HandleParticipantsChanged);

        // Device manager notifications are translated into this view model's own notification
        // codes.
        _deviceManagerService.NotificationRaised += HandleDeviceManagerNotifications;

        // A change in the spotlighted images triggers a full rebuild, while load progress for a
        // single image is handled in place by the notification handler.
        _spotlightImageService.RegisterPropertyChangedCallback(nameof(ISpotlightImageService.SpotlightedImages), HandleParticipantsChanged);
        _spotlightImageService.NotificationRaised += HandleSpotlightImageServiceNotification;

        _streamPanZoomService.NotificationRaised += HandleStreamPanZoomServiceNotification;

        // Settings changes refresh the video clip and flashlight flags.
        _appConfigurationService.RegisterPropertyChangedCallback(nameof(IAppConfigurationService.EffectiveSettings), HandleApplicationSettingsChanged);

        // Initial sync runs after all subscriptions are in place: HandleCallStateChanged builds
        // the first tile list and HandleApplicationSettingsChanged reads the current settings.
        RegisterEvents();
        UpdateIsMeetingState();
        HandleCallStateChanged();
        HandleApplicationSettingsChanged();
    }

    private void RegisterEvents()
    {
        _messengerService.Register<ImageCaptureMessage>(this, HandleImageCaptureMessage);
        _messengerService.Register<RemoteCaptureMessage>(this, HandleRemoteCaptureMessage);
    }

    /// <summary>
    /// Arms a snapshot for a remote user only when a local camera tile exists and no remote request
    /// is armed yet; a second request is ignored until TakeSnapShotAsync resets the flag. A null
    /// StreamType keeps the stored type, which is default after each reset.
    /// </summary>
    private void HandleImageCaptureMessage(object o, ImageCaptureMessage imageCaptureMessage)
    {
        if (imageCaptureMessage.Type == ImageCaptureMessageType.RemoteImageCaptureRequested && LocalParticipantStream is not null && !TakeSnapshotForRemoteUser)
        {
            _remoteCaptureUuid = imageCaptureMessage.RemoteCaptureUuid;
            _snapshotForRemoteUserStreamType = imageCaptureMessage.StreamType ?? _snapshotForRemoteUserStreamType;
            TakeSnapshotForRemoteUser = true;
        }
    }

    private void HandleRemoteCaptureMessage(object o, RemoteCaptureMessage remoteCaptureMessage)
    {
        // Relevant only while a snapshot is running and the remote capture service holds a
        // non-empty current snapshot id.
        if (remoteCaptureMessage.Type == RemoteCaptureMessageType.PromptingForLocation && TakingSnapShot && !string.IsNullOrEmpty(_remoteCaptureService.CurrentRemoteSnapshotUuid))
        {
            RemoteSnapshotPromptingForLocation = true;
        }
    }

    /// <summary>
    /// Reports whether remote capture is supported for this user; an unknown user gives false.
    /// </summary>
    public bool GetSupportsRemoteCaptureForUser(string userId)
    {
        return _remoteCaptureService.RemoteCaptureSupported.GetValueOrDefault(userId, false);
    }

    /// <summary>
    /// Remote capture is used only when it is supported and the user has not opted out. Unsupported
    /// gives false, supported with no stored choice gives true, and supported with a stored false
    /// gives false.
    /// </summary>
    public bool GetUseRemoteCaptureForUser(string userId)
    {
        return _remoteCaptureService.RemoteCaptureSupported.GetValueOrDefault(userId, false)
            && _useRemoteCapture.GetValueOrDefault(userId, true);
    }
    
    public void SetUseRemoteCaptureForUser(string userId, bool useRemoteCapture)
    {
        // The indexer adds or overwrites, so the latest choice for a user wins.
        _useRemoteCapture[userId] = useRemoteCapture;
    }

    public async Task TakeSnapShotAsync(ParticipantStreamInfo? participantStreamInfo, AnnotationSetDM annotationSet, int thickness, IAnnotationRenderer? renderer)
    {
        // Runs only for tiles that have a video stream and only when no other snapshot is in
        // progress; otherwise the call returns without effect.
        if (participantStreamInfo is { VideoStreamInfo: not null } && !TakingSnapShot)
        {
            JSImageReference? imageReference = null;
            try
            {
                TakingSnapShot = true;

                // Example: if a remote user asked for a screen share capture, the stored screen
                // share type is used even when the tile shows the camera.
                MediaStreamType serviceStreamType = TakeSnapshotForRemoteUser
                    ? _snapshotForRemoteUserStreamType
                    : _mapper.Map<MediaStreamType>(participantStreamInfo.VideoStreamInfo.VideoStreamViewModel.MediaStreamType);
                imageReference = await _callService.CaptureSnapshotAsync(participantStreamInfo.UserId, serviceStreamType, participantStreamInfo.IsLocal);

                // Annotations are flattened onto the captured frame. The renderer is sized to the
                // image, draws the frame and then the annotation set, and the resulting blob URL
                // replaces the original in the image cache. Without a renderer or annotations the
                // raw frame is kept.
                if (imageReference?.BlobUrl is not null && renderer is not null && annotationSet.HasAnnotations)
                {
                    renderer.VideoRect = new RectangleF(0, 0, Convert.ToSingle(imageReference.Width), Convert.ToSingle(imageReference.Height));
                    renderer.ClippingRect = new RectangleF(0, 0, Convert.ToSingle(imageReference.Width), Convert.ToSingle(imageReference.Height));
                    renderer.VideoElementWidth = participantStreamInfo.VideoElementWidth;
                    renderer.LineThickness = thickness;
                    await renderer.DrawURLAsync(imageReference.BlobUrl);
                    
                    await renderer.DrawAnnotationSetAsync(annotationSet);
                    imageReference.BlobUrl = await renderer.GetBlobURLAsync();
                    await _imageCacheService.UpdateImageReferenceAsync(imageReference);
                }
            
                GeoCoordinate? location = null;
                // For local tiles, a location-request message is sent before the device location
                // is read; remote tiles keep a null location.
                if(participantStreamInfo.IsLocal)
                {
                    _messengerService.Send<ImageCaptureMessage>(new ImageCaptureMessage(ImageCaptureMessageType.ImageCaptureRequestingLocation, null, null, "", null, _remoteCaptureUuid));
                    location = await _locationService.GetCurrentLocationAsync();
                }

                bool remoteCaptureInProgress = false;
                // For remote tiles, when remote capture is enabled and allowed for that user, a
                // guest token is fetched (empty if none) and a remote snapshot is requested, so
                // the remote device supplies the image.
                if (!participantStreamInfo.IsLocal && _remoteCaptureService.RemoteCaptureEnabled && GetUseRemoteCaptureForUser(participantStreamInfo.UserId))
                {
                    string authHeader = await _knowledgeCollectionService.GetGuestTokenForActiveCallAsync(true, participantStreamInfo.UserId) ?? string.Empty;
                    remoteCaptureInProgress = await _remoteCaptureService.RequestRemoteSnapshotAsync(participantStreamInfo.UserId, authHeader, serviceStreamType);
                }

                // While a remote capture is under way, the local frame is removed from the cache
                // instead of being published. Otherwise the frame is announced as ImageCaptured,
                // with the collection id (empty if the call has no collection) and the server call
                // id.
                if(remoteCaptureInProgress)
                {
                    await _imageCacheService.ClearImageReferenceAsync(imageReference?.Id ?? string.Empty);
                }
                else if (imageReference is not null)
                {
                    string callId = await _callService.GetServerCallIdAsync() ?? string.Empty;
                    _messengerService.Send<ImageCaptureMessage>(new ImageCaptureMessage(ImageCaptureMessageType.ImageCaptured,
                        imageReference, (_callService.ActiveCallInfo.Context as KnowledgeCollectionContext)?.CollectionId ?? string.Empty, callId, location, _remoteCaptureUuid));
                }
            }
            catch (Exception ex)
            {
                // Exceptions are written to the console and not rethrown, so the finally block
                // always restores the state.
                Console.WriteLine(ex.Message);
            }
            finally
            {
                //Attempt to restore UI if not successful.
                if (TakeSnapshotForRemoteUser && imageReference is null)
                {
                    // Sends RemoteImageCaptureFailed only for remote requests where no frame was
                    // captured.
                    _messengerService.Send<ImageCaptureMessage>(new ImageCaptureMessage(ImageCaptureMessageType.RemoteImageCaptureFailed, null, null, "", null, _remoteCaptureUuid));
                }
                
                // All remote-request state is reset whatever the outcome, which lets the next
                // RemoteImageCaptureRequested message be accepted.
                RemoteSnapshotPromptingForLocation = false;
                TakeSnapshotForRemoteUser = false;
                _remoteCaptureUuid = null;
                _snapshotForRemoteUserStreamType = default;
                TakingSnapShot = false;
            }
        }
    }

    /// <summary>
    /// Saves an annotated copy of a spotlighted image tile instead of a video frame. Nothing
    /// happens if the tile has no image data or another snapshot is running.
    /// </summary>
    public async Task TakeSnapShotFromImageAsync(ParticipantStreamInfo? participantStreamInfo, IJSObjectReference image, AnnotationSetDM annotationSet, int thickness, IAnnotationRenderer? renderer)
    {
        if (string.IsNullOrEmpty(participantStreamInfo?.SpotlightedImage?.Image))
        {
            return;
        }

        if (!TakingSnapShot)
        {
            try
            {
                TakingSnapShot = true;

                string? annotatedImageUrl = null;
                if (renderer is not null)
                {
                    renderer.LineThickness = thickness;
                    await renderer.DrawImageAsync(image);

                    await renderer.DrawAnnotationSetAsync(annotationSet);
                    annotatedImageUrl = await renderer.GetBlobURLAsync();
                }
                
                // Without a renderer no URL is produced, so nothing is saved.
                if(annotatedImageUrl is not null)
                {
                    JSImageReference imageReference = new()
                    { 
                        BlobUrl = annotatedImageUrl, 
                    };

                    // The location comes from the matching image item in the call's knowledge
                    // collection. A new GeoCoordinate is used when the collection or item is
                    // missing, or when the item has no location.
                    string kcId = (_callService.ActiveCallInfo.Context as KnowledgeCollectionContext)?.CollectionId ?? string.Empty;
                    var kc = _knowledgeCollectionService.KnowledgeCollections.FirstOrDefault(kc => kc.Id == kcId);
                    ImageKnowledgeItem? annotatedImageKI = kc?.Images.FirstOrDefault(image => image.Id == participantStreamInfo?.SpotlightedImage?.ImageId);
                    GeoCoordinate? imageGeolocation = annotatedImageKI?.Location ?? new GeoCoordinate();
                    
                    string callId = await _callService.GetServerCallIdAsync() ?? string.Empty;
                    await _cameraService.AddImageAsync(imageReference, kcId, callId, imageGeolocation, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                TakingSnapShot = false;
            }
        }
    }

    /// <summary>
    /// Pins a participant locally by id and rebuilds the tiles so that IsPinned moves; enabled only
    /// while CanPerformCallOperation holds.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanPerformCallOperation))]
    public void StartPin(RemoteSpotlightParameters parameters)
    {
        _pinnedParticipant = new SpotlightedParticipant(parameters.Id, 0);
        HandleParticipantsChanged();
    }

    /// <summary>
    /// Clears the local pin and rebuilds, so no tile remains pinned.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanPerformCallOperation))]
    public void StopPin()
    {
        _pinnedParticipant = null;
        HandleParticipantsChanged();
    }

    /// <summary>
    /// Example: stored priority 0 with ids a,b,c,d and priority 1 with e,f,g yields a,b,c,d,e,f,g.
    /// Whole requests are appended until the count reaches six, so the total can exceed six, and
    /// requests after that point are left out.
    /// </summary>
    public async Task RequestRemoteVideoStreamInitializationAsync(RemoteVideoStreamInitializationRequest request)
    {
        // A new request replaces any earlier one that has the same Priority.
        _remoteVideoStreamInitializationRequests.RemoveAll(x => x.Priority == request.Priority);
        _remoteVideoStreamInitializationRequests.Add(request);
        // Ascending by Priority, so ids from lower values are sent first.
        _remoteVideoStreamInitializationRequests.Sort((x, y) => x.Priority - y.Priority);

        List<string> ids = new List<string>();
        foreach (RemoteVideoStreamInitializationRequest request1 in _remoteVideoStreamInitializationRequests)
        {
            ids.AddRange(request1.Ids);
            
            if (ids.Count >= 6)
            {
                break;
            }
        }

        await _callService.RequestRemoteVideoStreamInitializationAsync(ids);
    }

    public async Task ToggleFrontBackCameraAsync()
    {
        await _deviceManagerService.ToggleFrontBackCameraAsync();
    }

    private void HandleDeviceManagerNotifications(NotificationArgs<DeviceManagerNotificationCode, object> notification)
    {
        if (notification.Code == DeviceManagerNotificationCode.CamerasChanged)
        {
            NotificationHelper.RaiseNormal(ParticipantsCodeDM.CamerasChanged);
        }
        else if (notification.Code == DeviceManagerNotificationCode.SelectedCameraChanged)
        {
            NotificationHelper.RaiseNormal(ParticipantsCodeDM.SelectedCameraChanged);
        }
    }

    /// <summary>
    /// Rebuilds every tile from the services. The old spotlight tiles, the old local screen share
    /// and the old aspect ratios are captured before the list is cleared, because the new tiles are
    /// fresh objects.
    /// </summary>
    private void HandleParticipantsChanged()
    {
        List<ParticipantStreamInfo> oldSpotlightedImages = SpotlightedImages;
        List<ParticipantStreamInfo> localSpotlightedImages = SpotlightedImages.FindAll(si => si.IsLocal);
        ParticipantStreamInfo? oldLocalScreenShare = ParticipantStreamInfos.FirstOrDefault(x => x.IsScreenShare && x.IsLocal);

        // Aspect ratios are keyed by UserId only; when one user has several tiles, the last tile's
        // ratio is restored to all of them.
        Dictionary<string, double> oldVideoAspectRatios = new Dictionary<string, double>();
        foreach (ParticipantStreamInfo participant in ParticipantStreamInfos)
        {
            if (participant.UserId is not null)
            {
                oldVideoAspectRatios[participant.UserId] = participant.VideoAspectRatio;
            }

            // Handlers are detached from the old tiles so that discarded tiles stop raising layout
            // notifications.
            participant.VideoAspectRatioChanged -= HandleVideoAspectRatioChanged;
        }

        ParticipantStreamInfos.Clear();

        List<ParticipantStreamInfo> remoteParticipantStreamInfos = MapRemoteParticipantStreams();
        List<ParticipantStreamInfo> localParticipantStreamInfos = MapLocalParticipantStreams();
        List<ParticipantStreamInfo> spotlightImageParticipantStreamInfos = MapSpotlightedImageParticipantStreams(oldSpotlightedImages);

        List<ParticipantStreamInfo> participantStreamInfos = new List<ParticipantStreamInfo>();
        // Order is local tiles first, then remote tiles, then (when appended) spotlighted images.
        participantStreamInfos.AddRange(localParticipantStreamInfos);
        participantStreamInfos.AddRange(remoteParticipantStreamInfos);

        // Without the recording feature, spotlighted images become separate tiles. With it, each
        // image takes over the first non-screen-share tile of the same user: that tile's video is
        // removed and the image is shown instead. An image whose user has no such tile is dropped.
        if (!IsSpotlightImageInCallRecordingFeatureSet)
        {
            participantStreamInfos.AddRange(spotlightImageParticipantStreamInfos);
        }
        else
        {
            foreach (ParticipantStreamInfo sisi in spotlightImageParticipantStreamInfos)
            {
                ParticipantStreamInfo? siToReuse = participantStreamInfos.FirstOrDefault(si => si.UserId == sisi.UserId && !si.IsScreenShare);
                if (siToReuse is not null)
                {
                    siToReuse.VideoStreamInfo = null;
                    siToReuse.SpotlightedImage = sisi.SpotlightedImage;
                    siToReuse.IsSpotlighted = true;
                }
            }
        }

        foreach (ParticipantStreamInfo participant in participantStreamInfos)
        {
            // A restored ratio keeps the layout stable until the new stream reports its own ratio.
            if (participant.UserId is not null && oldVideoAspectRatios.TryGetValue(participant.UserId, out double oldAspectRatio))
            {
                participant.VideoAspectRatio = oldAspectRatio;
            }

            participant.VideoAspectRatioChanged += HandleVideoAspectRatioChanged;
        }

        // Assigning a new list instance raises the property change for views.
        ParticipantStreamInfos = participantStreamInfos;
        
        ParticipantStreamInfo? localScreenShare = participantStreamInfos.FirstOrDefault(x => x.IsScreenShare && x.IsLocal);
        List<ParticipantStreamInfo> localSpotlightedStreams = participantStreamInfos.FindAll(x => x.IsSpotlightedImage && x.IsLocal);
        // Fullscreen is cleared when a local screen share newly appears or the number of local
        // spotlighted images grows, so the new content becomes visible. Otherwise the matching new
        // tile is found by Key, which gives null if the tile no longer exists.
        if (FullscreenParticipantStreamInfo != null)
        {
            if (oldLocalScreenShare is null && localScreenShare is not null || localSpotlightedImages != null && localSpotlightedStreams != null && localSpotlightedStreams.Count > localSpotlightedImages.Count)
            {
                FullscreenParticipantStreamInfo = null;
            }
            else
            {
                FullscreenParticipantStreamInfo = participantStreamInfos.Find(si => si.Key == FullscreenParticipantStreamInfo.Key);
            }
        }
    }

    private void HandleVideoAspectRatioChanged(object? sender, EventArgs e)
    {
        // Raise PropertyChanged for participants - necessary to update layout when video aspect ratio changes.
        OnPropertyChanged(nameof(ParticipantStreamInfos));
    }

    /// <summary>
    /// Runs as async void from the service callback. When the call stops, the pin, fullscreen tile,
    /// pending requests, caches and remote capture choices are cleared, annotations are removed and
    /// pan/zoom view models are disposed. Command state is refreshed in every case.
    /// </summary>
    private async void HandleIsCallActiveChanged()
    {
        if(!_callService.IsCallActive)
        {
            _pinnedParticipant = null;
            FullscreenParticipantStreamInfo = null;
            _remoteVideoStreamInitializationRequests.Clear();
            _videoStreamViewModels.Clear();
            _useRemoteCapture.Clear();

            await AnnotationsViewModel.RemoveAllAnnotationsAsync();

            foreach (StreamPanZoomViewModel streamPanZoomViewModel in _streamPanZoomViewModels.Values)
            {
                streamPanZoomViewModel.Dispose();
            }
            _streamPanZoomViewModels.Clear();
        }

        CommandsNotifyCanExecuteChanged();
    }

    /// <summary>
    /// Also run by the constructor. It rebuilds the tiles because the local tile's State is derived
    /// from the call state.
    /// </summary>
    private void HandleCallStateChanged()
    {
        HandleParticipantsChanged();
        CommandsNotifyCanExecuteChanged();

        CallState = _mapper.Map<CallState>(_callService.CallState);
    }

    private void HandleIsGroupCallChanged()
    {
        UpdateIsMeetingState();
    }

    private void HandleApplicationSettingsChanged()
    {
        IsVideoClipsAppSettingEnabled = _appConfigurationService.EffectiveSettings?.VideoClipsEnabled?.EffectiveValue ?? false;
        IsFlashlightAppSettingEnabled = _appConfigurationService.EffectiveSettings?.FlashlightEnabled?.EffectiveValue ?? false;
    }

    private void UpdateIsMeetingState()
    {
        // Either flag is enough to treat the call as a meeting.
        IsMeeting = _callService.IsTeamsMeeting || _callService.IsGroupCall;
    }

    private void UpdateIsCallInCollectionState()
    {
        IsCallInCollection = !string.IsNullOrEmpty((_callService.ActiveCallInfo.Context as KnowledgeCollectionContext)?.CollectionId);
    }

    /// <summary>
    /// For each remote participant this adds one tile per available non-screen-share stream, or a
    /// single video-less tile when there is none, then one tile per available screen share.
    /// Example: one camera and one screen share yield two tiles.
    /// </summary>
    private List<ParticipantStreamInfo> MapRemoteParticipantStreams()
    {
        List<ParticipantStreamInfo> participantStreamInfos = new List<ParticipantStreamInfo>();
        foreach (RemoteParticipantInfo serviceRemoteParticipant in _callService.RemoteParticipantInfos)
        {
            Contact? contact = GetContactFromServiceParticipant(serviceRemoteParticipant);
            string displayName = GetDisplayName(serviceRemoteParticipant, contact);
            string profilePicture = GetProfilePicture(contact);

            bool isPinned = serviceRemoteParticipant.UserId == _pinnedParticipant?.Id;
            bool isSpotlighted = _callService.SpotlightedParticipants.Any(x => x.Id == serviceRemoteParticipant.UserId);
            // Position in the dominant speaker list, or -1 when the participant is not in it.
            int dominantSpeakerRank = _callService.DominantSpeakers.FindIndex(x => x == serviceRemoteParticipant.UserId);
            // Flashlight state is matched by participant id; a participant with no entry gets
            // false for both flags.
            bool isFlashlightEnabled = _callService.FlashlightEnabledStates.Any(x => x.ParticipantId == serviceRemoteParticipant.UserId && x.IsEnabled);
            bool isFlashlightSupported = _callService.FlashlightEnabledStates.Any(x => x.ParticipantId == serviceRemoteParticipant.UserId && x.IsSupported);

            // Recording info is looked up once per participant. A non-screen-share entry goes to
            // camera tiles, a screen-share entry goes to screen-share tiles, and every other tile
            // gets an idle placeholder.
            Services.Models.Call.LocalRecordingParticipantInfo? localRecordingParticipantInfo =
                _callService.LocalRecordingParticipants.FindIndex(x => x.ParticipantId == serviceRemoteParticipant.UserId) is var index and >=0
                        ? _callService.LocalRecordingParticipants[index]
                        : null;

            List<RemoteVideoStreamInfo> remoteVideoStreamInfos = serviceRemoteParticipant.RemoteVideoStreamInfos.Where(x => x.IsAvailable && x.VideoStream.MediaStreamType != Services.Models.Call.MediaStreamType.ScreenSharing).ToList();
            if (remoteVideoStreamInfos.Any())
            {
                foreach (RemoteVideoStreamInfo remoteVideoStreamInfo in remoteVideoStreamInfos)
                {
                    // Example key: user "u1" with stream id 2 gives "u1-2", so the same stream
                    // keeps its view model across rebuilds.
                    VideoStreamViewModel videoStreamViewModel = GetVideoStreamViewModel($"{serviceRemoteParticipant.UserId}-{remoteVideoStreamInfo.Id}", remoteVideoStreamInfo.VideoStream);
                    var videoStreamInfo = new VideoStreamInfo(remoteVideoStreamInfo.Id.ToString(), remoteVideoStreamInfo.IsRendering, videoStreamViewModel);

                    participantStreamInfos.Add(new ParticipantStreamInfo()
                    {
                        UserId = serviceRemoteParticipant.UserId,
                        DisplayName = displayName,
                        DominantSpeakerRank = dominantSpeakerRank,
                        IsMuted = serviceRemoteParticipant.IsMuted,
                        IsSpeaking = serviceRemoteParticipant.IsSpeaking,
                        ProfilePicture = profilePicture,
                        State = _mapper.Map<ParticipantState>(serviceRemoteParticipant.State),
                        Kind = _mapper.Map<ParticipantKind>(serviceRemoteParticipant.Kind),
                        VideoStreamInfo = videoStreamInfo,
                        IsPinned = isPinned,
                        IsSpotlighted = isSpotlighted,
                        StreamPanZoomViewModel = GetStreamPanZoomViewModel(remoteVideoStreamInfo.VideoStream.MediaStreamType, serviceRemoteParticipant.UserId),
                        LocalRecordingParticipantInfo = localRecordingParticipantInfo is null || localRecordingParticipantInfo.Value.IsScreenShare
                            ? new LocalRecordingParticipantInfo(string.Empty, LocalRecordingParticipantRequestState.Idle, 
                                    false, false, false, false)
                            : _mapper.Map<LocalRecordingParticipantInfo>(localRecordingParticipantInfo),
                        HasLocalRecordingCapability = ParticipantHasCapabilityEnabled(ParticipantControlCapabilityType.RecordingControl, serviceRemoteParticipant.UserId),
                        IsFlashlightEnabled = isFlashlightEnabled,
                        IsFlashlightSupported = isFlashlightSupported,
                    });
                }
            }
            else
            {
                participantStreamInfos.Add(new ParticipantStreamInfo()
                {
                    UserId = serviceRemoteParticipant.UserId,
                    DisplayName = displayName,
                    DominantSpeakerRank = dominantSpeakerRank,
                    IsMuted = serviceRemoteParticipant.IsMuted,
                    IsSpeaking = serviceRemoteParticipant.IsSpeaking,
                    ProfilePicture = profilePicture,
                    State = _mapper.Map<ParticipantState>(serviceRemoteParticipant.State),
                    Kind = _mapper.Map<ParticipantKind>(serviceRemoteParticipant.Kind),
                    IsPinned = isPinned,
                    IsSpotlighted = isSpotlighted,
                    LocalRecordingParticipantInfo = localRecordingParticipantInfo is null || localRecordingParticipantInfo.Value.IsScreenShare
                            ? new LocalRecordingParticipantInfo(string.Empty, LocalRecordingParticipantRequestState.Idle, 
                                    false, false, false, false)
                            : _mapper.Map<LocalRecordingParticipantInfo>(localRecordingParticipantInfo),
                    HasLocalRecordingCapability = ParticipantHasCapabilityEnabled(ParticipantControlCapabilityType.RecordingControl, serviceRemoteParticipant.UserId),
                });
            }

            List<RemoteVideoStreamInfo> screenShareVideoStreamInfos = serviceRemoteParticipant.RemoteVideoStreamInfos.Where(x => x.IsAvailable && x.VideoStream.MediaStreamType == Services.Models.Call.MediaStreamType.ScreenSharing).ToList();
            if (screenShareVideoStreamInfos.Any())
            {
                foreach (RemoteVideoStreamInfo screenShareVideoStreamInfo in screenShareVideoStreamInfos)
                {
                    VideoStreamViewModel videoStreamViewModel = GetVideoStreamViewModel($"{serviceRemoteParticipant.UserId}-{screenShareVideoStreamInfo.Id}", screenShareVideoStreamInfo.VideoStream);
                    var videoStreamInfo = new VideoStreamInfo(screenShareVideoStreamInfo.Id.ToString(), screenShareVideoStreamInfo.IsRendering, videoStreamViewModel);

                    // Screen share tiles carry no speaking, pinning, spotlight, dominant speaker
                    // rank, flashlight or pan/zoom data.
                    participantStreamInfos.Add(new ParticipantStreamInfo()
                    {
                        UserId = serviceRemoteParticipant.UserId,
                        DisplayName = displayName,
                        IsMuted = serviceRemoteParticipant.IsMuted,
                        IsSpeaking = false,
                        ProfilePicture = profilePicture,
                        State = _mapper.Map<ParticipantState>(serviceRemoteParticipant.State),
                        Kind = _mapper.Map<ParticipantKind>(serviceRemoteParticipant.Kind),
                        VideoStreamInfo = videoStreamInfo,
                        LocalRecordingParticipantInfo = localRecordingParticipantInfo is null || !localRecordingParticipantInfo.Value.IsScreenShare
                                ? new LocalRecordingParticipantInfo(string.Empty, LocalRecordingParticipantRequestState.Idle,
                                        false, false, false, false)
                                : _mapper.Map<LocalRecordingParticipantInfo>(localRecordingParticipantInfo),
                        HasLocalRecordingCapability = ParticipantHasCapabilityEnabled(ParticipantControlCapabilityType.RecordingControl, serviceRemoteParticipant.UserId),
                    });
                }
            }
        }

        return participantStreamInfos;
    }

    private Contact? GetContactFromServiceParticipant(RemoteParticipantInfo remoteParticipantInfo)
    {
        // Null when the contacts service has no entry for this user id.
        return _contactsService.Instance.FindContactById(remoteParticipantInfo.UserId);
    }

    /// <summary>
    /// Name order is the participant's own name, then the contact name, then the localized Unknown
    /// string; a null participant is accepted.
    /// </summary>
    private static string GetDisplayName(RemoteParticipantInfo remoteParticipantInfo, Contact? contact)
    {
        if (!String.IsNullOrEmpty(remoteParticipantInfo?.Name))
        {
            return remoteParticipantInfo.Name;
        }
        else
        {
            return contact?.Name ?? Strings.Unknown;
        }
    }

    private static string GetProfilePicture(Contact? contact)
    {
        // Empty string when there is no contact.
        return contact is not null ? contact.ProfilePicture : string.Empty;
    }

    /// <summary>
    /// Returns the local camera tile first in every case, even with no local video stream, plus a
    /// local screen share tile when one is active. HasLocalRecordingCapability is fixed to true for
    /// local tiles.
    /// </summary>
    private List<ParticipantStreamInfo> MapLocalParticipantStreams()
    {
        List<ParticipantStreamInfo> participantStreamInfos = new List<ParticipantStreamInfo>();

        // Spotlight, pin and recording state are matched against the local user's id, just as for
        // remote tiles.
        bool isSpotlighted = _callService.SpotlightedParticipants.Any(x => x.Id == _callService.UserId);
        bool isPinned = _callService.UserId == _pinnedParticipant?.Id;
        int index = _callService.LocalRecordingParticipants.FindIndex(x => x.ParticipantId == _callService.UserId);
        Services.Models.Call.LocalRecordingParticipantInfo? localRecordingParticipantInfo = index < 0
                 ? null
                 : _callService.LocalRecordingParticipants[index];

        // State goes through two mappings: first the service call state to the view CallState,
        // then that to ParticipantState.
        ParticipantStreamInfo participantStreamInfo = new ParticipantStreamInfo()
        {
            UserId = _callService.UserId,
            DisplayName = _callService.DisplayName,
            IsMuted = _callService.IsMuted,
            ProfilePicture = _imageService.GetCurrentUserProfilePicture(),
            State = _mapper.Map<ParticipantState>(_mapper.Map<CallState>(_callService.CallState)),
            Kind = ParticipantKind.CommunicationUser,
            VideoStreamInfo = _callService.LocalVideoStream is null ? null : new VideoStreamInfo("local", true, GetVideoStreamViewModel("local", _callService.LocalVideoStream)),
            IsLocal = true,
            IsPinned = isPinned,
            IsSpotlighted = isSpotlighted,
            StreamPanZoomViewModel = _callService.LocalVideoStream is not null ? GetStreamPanZoomViewModel(_callService.LocalVideoStream.MediaStreamType, _callService.UserId) : null,
            LocalRecordingParticipantInfo = localRecordingParticipantInfo is null || localRecordingParticipantInfo.Value.IsScreenShare
                            ? new LocalRecordingParticipantInfo(string.Empty, LocalRecordingParticipantRequestState.Idle,
                                    false, false, false, false)
                            : _mapper.Map<LocalRecordingParticipantInfo>(localRecordingParticipantInfo),
            HasLocalRecordingCapability = true,
            IsFlashlightEnabled = _callService.LocalVideoStreamInfo.IsFlashlightEnabled,
            IsFlashlightSupported = _callService.LocalVideoStreamInfo.IsFlashlightSupported,
        };

        participantStreamInfos.Add(participantStreamInfo);

        if (_callService.LocalScreenShareVideoStream is not null)
        {
            // The fixed key "localScreenShare" lets the same stream keep its view model across
            // rebuilds.
            VideoStreamViewModel videoStreamViewModel = GetVideoStreamViewModel("localScreenShare", _callService.LocalScreenShareVideoStream);
            var videoStreamInfo = new VideoStreamInfo("localScreenShare", true, videoStreamViewModel);

            participantStreamInfos.Add(new ParticipantStreamInfo()
            {
                UserId = _callService.UserId,
                DisplayName = _callService.DisplayName,
                IsMuted = _callService.IsMuted,
                ProfilePicture = _imageService.GetCurrentUserProfilePicture(),
                State = _mapper.Map<ParticipantState>(_mapper.Map<CallState>(_callService.CallState)),
                Kind = ParticipantKind.CommunicationUser,
                VideoStreamInfo = videoStreamInfo,
                IsLocal = true,
                LocalRecordingParticipantInfo = localRecordingParticipantInfo is null || !localRecordingParticipantInfo.Value.IsScreenShare
                            ? new LocalRecordingParticipantInfo(string.Empty, LocalRecordingParticipantRequestState.Idle,
                                    false, false, false, false)
                            : _mapper.Map<LocalRecordingParticipantInfo>(localRecordingParticipantInfo),
                HasLocalRecordingCapability = true,
            });
        }

        return participantStreamInfos;
    }

    /// <summary>
    /// Requires an active call, a state other than Disconnected and a non-empty call id.
    /// </summary>
    private bool CanPerformCallOperation()
    {
        return _callService.IsCallActive && _callService.CallState != Services.Models.Call.CallState.Disconnected
            && !string.IsNullOrEmpty(_callService.ActiveCallInfo.CallId);
    }

    /// <summary>
    /// Besides the pin commands' CanExecute, this refreshes IsCallInCollection, which is why
    /// ActiveCallInfo changes are routed here.
    /// </summary>
    private void CommandsNotifyCanExecuteChanged()
    {
        StartPinCommand.NotifyCanExecuteChanged();
        StopPinCommand.NotifyCanExecuteChanged();
        UpdateIsCallInCollectionState();
    }

    /// <summary>
    /// Video tiles pass the mode to their stream view model, except local screen shares, which are
    /// left unchanged. Image tiles store the mode on the spotlighted image and raise
    /// SpotlightedImageScalingModeChanged with the tile. Tiles with neither are ignored.
    /// </summary>
    public async Task SetScalingModeAsync(ParticipantStreamInfo? participantStreamInfo, ScalingMode newScalingMode)
    {
        if (participantStreamInfo?.VideoStreamInfo is not null)
        {
            if (!(participantStreamInfo.IsLocal && participantStreamInfo.VideoStreamInfo.VideoStreamViewModel.MediaStreamType == Models.Call.MediaStreamType.ScreenSharing))
            {
                await participantStreamInfo.VideoStreamInfo.VideoStreamViewModel.SetScalingModeAsync(newScalingMode);
            }
        }
        else if (!string.IsNullOrEmpty(participantStreamInfo?.SpotlightedImage?.Image))
        {
            participantStreamInfo.SpotlightedImage.ScalingMode = newScalingMode;
            NotificationHelper.RaiseNormal(ParticipantsCodeDM.SpotlightedImageScalingModeChanged, participantStreamInfo);
        }
    }

    /// <summary>
    /// Builds one tile per spotlighted image, always muted, connected and spotlighted, with no
    /// video. The local user gets the call's display name; other users are named through their
    /// participant and contact, or Unknown when the owner is not in the call.
    /// </summary>
    private List<ParticipantStreamInfo> MapSpotlightedImageParticipantStreams(List<ParticipantStreamInfo> oldSpotlightedImages)
    {
        List<ParticipantStreamInfo> spotlightImageParticipantStreamInfos = new List<ParticipantStreamInfo>();
        _spotlightImageService.SpotlightedImages.ForEach(si =>
        {
            RemoteParticipantInfo? remoteParticipant = _callService.RemoteParticipantInfos.FirstOrDefault(rpi => rpi.UserId == si.UserId);
            Contact? contact = remoteParticipant != null ? GetContactFromServiceParticipant(remoteParticipant) : null;
            
            ParticipantStreamInfo spotlightImageParticipantStreamInfo = new()
            {
                UserId = si.UserId,
                DisplayName = si.UserId == _callService.UserId ? _callService.DisplayName : GetDisplayName(remoteParticipant, contact),
                IsMuted = true,
                ProfilePicture = GetProfilePicture(contact),
                State = ParticipantState.Connected,
                Kind = ParticipantKind.CommunicationUser,
                VideoStreamInfo = null,
                IsLocal = si.UserId == _callService.UserId,
                IsPinned = false,
                IsSpotlighted = true,
                SpotlightedImage = _mapper.Map<SpotlightedImageDM>(si)
            };

            //Copy and persist the old scaling mode when the image is replaced
            ParticipantStreamInfo? oldSpotlightedImage = oldSpotlightedImages.FirstOrDefault(osi => osi.SpotlightedImage?.SpotlightId is not null && osi.SpotlightedImage.SpotlightId == spotlightImageParticipantStreamInfo.SpotlightedImage.SpotlightId);
            if (oldSpotlightedImage?.SpotlightedImage is not null)
            {
                spotlightImageParticipantStreamInfo.SpotlightedImage.ScalingMode = oldSpotlightedImage.SpotlightedImage.ScalingMode;
            }

            spotlightImageParticipantStreamInfos.Add(spotlightImageParticipantStreamInfo);
        });

        return spotlightImageParticipantStreamInfos;
    }

    /// <summary>
    /// ImageLoaded and ImageLoadFailed update the existing tile in place rather than rebuilding.
    /// The tile must match both SpotlightId and ImageId, so a notification for an image already
    /// replaced within the same spotlight is ignored. Only ImageLoaded copies the image data.
    /// </summary>
    private void HandleSpotlightImageServiceNotification(NotificationArgs<SpotlightImageNotificationCode, object> args)
    {
        switch (args.Code)
        {
            case SpotlightImageNotificationCode.ImageLoaded: 
            case SpotlightImageNotificationCode.ImageLoadFailed: 
                if (args.Payload is SpotlightedImage spotlightedImage)
                {
                    ParticipantStreamInfo? si = ParticipantStreamInfos.FirstOrDefault((i) => !string.IsNullOrEmpty(i.SpotlightedImage?.SpotlightId) && i.SpotlightedImage?.SpotlightId == spotlightedImage?.SpotlightId);
                    if (si?.SpotlightedImage is not null && spotlightedImage.ImageId == si.SpotlightedImage.ImageId && spotlightedImage.SpotlightId == si.SpotlightedImage.SpotlightId)
                    {
                        si.SpotlightedImage.LoadStatus = _mapper.Map<SpotlightImageLoadStatusDM>(spotlightedImage.LoadStatus);
                        if (args.Code == SpotlightImageNotificationCode.ImageLoaded)
                        {
                            si.SpotlightedImage.Image = spotlightedImage.Image;
                        }
                    }
                }

                break;
        }
    }

    private void HandleStreamPanZoomServiceNotification(NotificationArgs<StreamPanZoomNotificationCode, object> args)
    {
        if (args.Code == StreamPanZoomNotificationCode.PanZoomFeatureUnavailable)
        {
            // Passed on as this view model's StreamPanZoomUnavailable notification.
            NotificationHelper.RaiseNormal(ParticipantsCodeDM.StreamPanZoomUnavailable);
        }
    }

    /// <summary>
    /// Reuses the cached view model only when it wraps the same stream; otherwise a new one
    /// overwrites the entry. Example: if a remote camera restarts with a new stream under the same
    /// key, a fresh view model replaces the old one.
    /// </summary>
    private VideoStreamViewModel GetVideoStreamViewModel(string id, IVideoStream videoStream)
    {
        if (_videoStreamViewModels.TryGetValue(id, out VideoStreamViewModel? videoStreamViewModel) && videoStreamViewModel is not null && videoStreamViewModel.HasSameStream(videoStream))
        {
            return videoStreamViewModel;
        }
        else
        {
            var newVideoStreamViewModel = new VideoStreamViewModel(_mapper, videoStream);
            if (!_videoStreamViewModels.TryAdd(id, newVideoStreamViewModel))
                _videoStreamViewModels[id] = newVideoStreamViewModel;
            return newVideoStreamViewModel;
        }
    }

    /// <summary>
    /// One pan/zoom view model per stream type and owner, shared by every tile with that pair. If
    /// the key already exists holding null, the new view model is disposed and null is returned.
    /// </summary>
    private StreamPanZoomViewModel? GetStreamPanZoomViewModel(MediaStreamType mediaStreamType, string streamOwnerParticipantId)
    {
        String id = $"{mediaStreamType}-{streamOwnerParticipantId}";

        if (_streamPanZoomViewModels.TryGetValue(id, out StreamPanZoomViewModel? streamPanZoomViewModel) && streamPanZoomViewModel is not null)
        {
            return streamPanZoomViewModel;
        }

        var newStreamPanZoomViewModel = new StreamPanZoomViewModel(mediaStreamType, streamOwnerParticipantId, _callService, _streamPanZoomService);
        if (!_streamPanZoomViewModels.TryAdd(id, newStreamPanZoomViewModel))
        {
            newStreamPanZoomViewModel.Dispose();
            return null;
        }

        return newStreamPanZoomViewModel;
    }

    /// <summary>
    /// Returns false when the user has no entry, the capability is absent or unset, or any
    /// exception occurs.
    /// </summary>
    private bool ParticipantHasCapabilityEnabled(ParticipantControlCapabilityType capabilityType, string userId)
    {
        bool result = false;
        try
        {
            //Cache the list locally so it doesn't change while finding the index
            List<ParticipantControlCapabilities> participantControlCapabilities = _callService.ParticipantControlCapabilities;
            int index = participantControlCapabilities.FindIndex(x => x.ParticipantId == userId);
            if (index >= 0)
            {
                ParticipantControlCapabilities capabilities = participantControlCapabilities[index];
                if (capabilities.TryGetCapability(capabilityType, out ParticipantControlCapability? capability) && capability.HasValue)
                {
                    result = capability.Value.Enabled;
                }
            }
        }
        catch
        {
            // Suppress
        }
        return result;
    }
}
