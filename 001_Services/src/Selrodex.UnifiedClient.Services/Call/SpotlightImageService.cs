/*
 * Keeps the call's list of spotlighted images in step between the local user and other
 * participants through a shared call container. Messenger handlers registered at construction
 * track the container, feature flags, the local user id, image downloads and call state. A Connect
 * message hands over the container and registers remote add and remove callbacks, which are posted
 * to the captured synchronization context before they touch the list. Local starts and stops
 * change the list first, raise a change notification, then write to or delete from the container.
 * Every list change is made in place, so each is followed by an explicit OnPropertyChanged.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Services.Call;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.Call;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace Selrodex.UnifiedClient.Services;

public partial class SpotlightImageService : ServiceBase<SpotlightImageNotificationCode>, ISpotlightImageService
{
    #region ObservableProperties

    [ObservableProperty]
    private string _localAcsUserId = string.Empty;

    /// <summary>
    /// Entries are matched three ways: Key for container sync, SpotlightId for local stops, and
    /// CollectionId plus ImageId for duplicate checks.
    /// </summary>
    [ObservableProperty]
    private List<SpotlightedImage> _spotlightedImages = [];

    [ObservableProperty]
    private bool _isCallContainerReady = false;

    /// <summary>
    /// Ends up as the SpotlightImage flag combined with container readiness, whichever of
    /// Configured and Connect comes first; for example, a Configured with the flag on before any
    /// Connect leaves it false until the container's load succeeds.
    /// </summary>
    [ObservableProperty]
    private bool _isImageSpotlightingAvailable = false;

    [ObservableProperty]
    private bool _isSpotlightImageInCallRecordingFeatureSet = false;

    #endregion

    #region Private Attributes

    private bool _disposedValue;
    private readonly IAppConfigurationService _appConfigurationService;
    private readonly IImageService _imageService;
    private readonly ILogger<SpotlightImageService> _logger;
    private ICallSharedMapContainer? _callSharedMapContainer;
    /// <summary>
    /// Captured on the constructing thread; null when that thread has no context, and then remote
    /// callbacks and notifications run on whatever thread raised them.
    /// </summary>
    private readonly SynchronizationContext? _syncContext;
    /// <summary>
    /// Cached SpotlightImage flag; it also gates RaiseError, so errors are silent while it is
    /// false, including before configuration arrives.
    /// </summary>
    private bool _spotlightedImageFeatureEnabled;

    #endregion

    #region Constructor

    public SpotlightImageService(IBaseServices baseServices, IAppConfigurationService appConfigService, IImageService imageService, ILogger<SpotlightImageService> logger)
        : base(baseServices)
    {
        _appConfigurationService = appConfigService;
        _imageService = imageService;
        _logger = logger;
        _syncContext = SynchronizationContext.Current;
        Initialization = InitializeAsync();
    }

    private async Task InitializeAsync()
    {
        // Task.Delay(0) is already complete, so the await continues synchronously: RegisterEvents
        // has run before the constructor returns, and Initialization is a completed task.
        await Task.Delay(0);
        RegisterEvents();
    }

    #endregion

    #region Dispose

    ~SpotlightImageService()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                return;
            }

            _disposedValue = true;
        }
    }
    #endregion

    #region Messenger Events

    private void RegisterEvents()
    {
        MessengerService.Register<CallContainerMessage>(this, HandleCallContainerMessage);
        MessengerService.Register<AppConfigurationMessage>(this, HandleAppConfigMessage);
        MessengerService.Register<AcsTokenMessage>(this, HandleAcsTokenMessage);
        MessengerService.Register<ImageMessage>(this, HandleImageMessage);
        MessengerService.Register<CallMessage>(this, HandleCallMessage);
    }

    /// <summary>
    /// On Connect the container is marked ready and the remote callbacks are registered before
    /// existing entries are loaded; a load failure is only logged and leaves availability
    /// unchanged. A Connect without a container and a CreateFailure both raise CallHasNoContainer,
    /// which RaiseError drops while the flag is off.
    /// </summary>
    private async void HandleCallContainerMessage(object s, CallContainerMessage callContainerMessage)
    {
        if (callContainerMessage.Type == CallContainerMessageType.Connect)
        {
            _callSharedMapContainer = callContainerMessage.Container;

            if (_callSharedMapContainer != null)
            {
                IsCallContainerReady = true;
                _callSharedMapContainer.RegisterSpotlightImageCallbacks(
                    new AddSpotlightImageDelegate(HandleRemoteAddSpotlightImage),
                    new RemoveSpotlightImageDelegate(HandleRemoteRemoveSpotlightImage));
                try
                {
                    await _callSharedMapContainer.LoadSpotlightedImagesForExistingCallAsync();
                    IsImageSpotlightingAvailable = _spotlightedImageFeatureEnabled;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "HandleCallContainerMessage: spotlighted images could not be loaded: {Message}", ex.Message);
                }
            }
            else
            {
                RaiseError(SpotlightImageNotificationCode.CallHasNoContainer, null);
            }
        }
        else if (callContainerMessage.Type == CallContainerMessageType.Disconnect)
        {
            // Disconnect drops the container and every entry, local and remote, without sending
            // stop messages or touching the container.
            IsCallContainerReady = false;
            _callSharedMapContainer = null;
            IsImageSpotlightingAvailable = false;
            SpotlightedImages.Clear();
            OnPropertyChanged(nameof(SpotlightedImages));
        }
        else if (callContainerMessage.Type == CallContainerMessageType.CreateFailure)
        {
            RaiseError(SpotlightImageNotificationCode.CallHasNoContainer, null);
        }
    }

    private async void HandleAppConfigMessage(object o, AppConfigurationMessage appConfigMessage)
    {
        if (appConfigMessage.Type == AppConfigurationMessageType.Configured)
        {
            // Both flags are reread on every Configured message. Availability uses the container
            // state at this moment, so a flag of true with no container yet gives false.
            _spotlightedImageFeatureEnabled = await _appConfigurationService.IsEnabledAsync("SpotlightImage");
            IsImageSpotlightingAvailable = _spotlightedImageFeatureEnabled && IsCallContainerReady;
            IsSpotlightImageInCallRecordingFeatureSet = await _appConfigurationService.IsEnabledAsync("SpotlightImageInCallRecording");
        }
    }

    private void HandleAcsTokenMessage(object o, AcsTokenMessage acsTokenMessage)
    {
        if (acsTokenMessage.Type == AcsTokenMessageType.TokenAvailable)
        {
            // The id is stamped on new local entries and compared with UserId to find the local
            // user's own spotlights.
            LocalAcsUserId = acsTokenMessage.AcsUserId;
        }
        else if (acsTokenMessage.Type == AcsTokenMessageType.TokenRevoked)
        {
            LocalAcsUserId = string.Empty;
        }
    }

    private void HandleImageMessage(object sender, ImageMessage message)
    {
        if (message.Type == ImageMessageType.GotImage || message.Type == ImageMessageType.FailedToGetImage)
        {
            _logger.LogTrace("SpotlightImageService.HandleImageMessage " + message.Item.Id + " [");
            // Matches by ImageId only: the first matching entry is updated, and messages for
            // images not in the list are ignored.
            var spotlightImage = SpotlightedImages.FirstOrDefault(si => si.ImageId == message.Item.Id);
            if (spotlightImage != null)
            {
                if (message.Type == ImageMessageType.GotImage)
                {
                    spotlightImage.Image = message.Item.Image;
                    spotlightImage.LoadStatus = SpotlightImageLoadStatus.Loaded;
                    _logger.LogTrace("SpotlightImageService.HandleImageMessage - RaiseNormal " + message.Item.Id);
                    RaiseNormal(SpotlightImageNotificationCode.ImageLoaded, spotlightImage);
                }
                else if (message.Type == ImageMessageType.FailedToGetImage)
                {
                    spotlightImage.LoadStatus = SpotlightedImage.MapImageFailureReason(message.Reason);
                    _logger.LogTrace("SpotlightImageService.HandleImageMessage - RaiseError " + message.Item.Id);
                    RaiseError(SpotlightImageNotificationCode.ImageLoadFailed, spotlightImage);
                }
            }
            _logger.LogTrace("SpotlightImageService.HandleImageMessage " + message.Item.Id + " ]");
        }
    }

    private async void HandleCallMessage(object sender, CallMessage message)
    {
        // When disconnecting from call, make sure my spotlighted images are removed from other's maps.
        if (message.Type == CallMessageType.StateChanged && message.State == CallState.Disconnecting)
        {
            // Walks backwards because StopImageSpotlightAsync removes the entry from this list,
            // and a forward index would skip the element after each removal; each of the local
            // user's entries is also deleted from the container.
            for (int i = SpotlightedImages.Count - 1; i >= 0; i--)
            {
                SpotlightedImage spotlightedImage = SpotlightedImages[i];
                if (spotlightedImage.UserId == LocalAcsUserId)
                {
                    await StopImageSpotlightAsync(spotlightedImage.SpotlightId);
                }
            }
        }
    }

    #endregion

    #region Notification Support

    /// <summary>
    /// Hops to the thread pool and then posts to the captured context, so the notification is
    /// raised after this method returns, never inline; without a context it runs on the pool
    /// thread.
    /// </summary>
    private void RaiseNormal(SpotlightImageNotificationCode notiCode, SpotlightedImage? si)
    {
        _ = Task.Run(() =>
        {
            if (_syncContext != null)
            {
                _syncContext.Post(ob =>
                {
                    NotificationHelper.RaiseNormal(notiCode, si);
                }, null);
            }
            else
            {
                NotificationHelper.RaiseNormal(notiCode, si);
            }
        });
    }

    /// <summary>
    /// Same delivery as RaiseNormal, but nothing is raised while the SpotlightImage flag is off.
    /// </summary>
    private void RaiseError(SpotlightImageNotificationCode notiCode, SpotlightedImage? si)
    {
        if (_spotlightedImageFeatureEnabled)
        {
            _ = Task.Run(() =>
            {
                if (_syncContext != null)
                {
                    _syncContext.Post(ob =>
                    {
                        NotificationHelper.RaiseError(notiCode, si);
                    }, null);
                }
                else
                {
                    NotificationHelper.RaiseError(notiCode, si);
                }
            });
        }
    }

    #endregion

    #region Remote Callbacks

    /// <summary>
    /// Container callbacks can arrive on any thread; posting runs the list change on the captured
    /// context, as the notifications are.
    /// </summary>
    private void HandleRemoteAddSpotlightImage(string imageKey, string jsonSpotlightImage)
    {
        if (_syncContext != null)
        {
            _syncContext.Post(ob =>
            {
                StartRemoteImageSpotlight(imageKey, jsonSpotlightImage);
            }, null);
        }
        else
        {
            StartRemoteImageSpotlight(imageKey, jsonSpotlightImage);
        }
    }

    private void HandleRemoteRemoveSpotlightImage(string imageKey)
    {
        if (_syncContext != null)
        {
            _syncContext.Post(ob =>
            {
                StopRemoteImageSpotlight(imageKey);
            }, null);
        }
        else
        {
            StopRemoteImageSpotlight(imageKey);
        }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Returns true only when a new entry was added and sent to the container; it returns false
    /// when anyone already spotlights the same collection and image, or when no container is
    /// connected.
    /// </summary>
    public async Task<bool> StartImageSpotlightAsync(string collectionId, string imageId, string fullurl, string driveId, string guestToken = "")
    {
        _logger.LogTrace("SpotlightImageService.StartImageSpotlight - [ " + collectionId + ":" + imageId);
        var success = false;

        // If feature is available, stop any other images I may be spotlighting.
        if (IsSpotlightImageInCallRecordingFeatureSet)
        {
            var sourceImage = SpotlightedImages.FirstOrDefault(si => si.UserId == LocalAcsUserId);
            if(sourceImage != null)
            {
                await StopImageSpotlightAsync(sourceImage.SpotlightId, false);
            }
        }

        var myImage = SpotlightedImages.FirstOrDefault(si => si.CollectionId == collectionId && si.ImageId == imageId);
        if (myImage == null && _callSharedMapContainer != null)
        {
            myImage = new SpotlightedImage(LocalAcsUserId, collectionId, imageId, fullurl, driveId, null);
            myImage.GuestToken = guestToken;
            _logger.LogTrace($"SpotlightImageService.StartImageSpotlight - ADD {collectionId}:{imageId}:{myImage.SpotlightId}");
            SpotlightedImages.Add(myImage);
            // An empty image result marks the entry Loading; HandleImageMessage later sets Loaded
            // or a failure status when a download message for this ImageId arrives.
            myImage.Image = _imageService.GetImage(driveId, imageId, guestToken, true);
            myImage.LoadStatus = string.IsNullOrEmpty(myImage.Image) ? SpotlightImageLoadStatus.Loading : SpotlightImageLoadStatus.Loaded;
            OnPropertyChanged(nameof(SpotlightedImages));
            // Serialized after Image and LoadStatus are set and stored under Key; other
            // participants get it through their add callback and rebuild it in
            // StartRemoteImageSpotlight.
            var jsonString = JsonSerializer.Serialize(myImage);
            _logger.LogTrace("SpotlightImageService.StartImageSpotlight - ADD REMOTE " + collectionId + ":" + imageId);
            await _callSharedMapContainer.AddSpotlightImage(myImage.Key, jsonString);
            success = true;
        }
        _logger.LogTrace("SpotlightImageService.StartImageSpotlight - ]");
        return success;
    }

    // Local user wants to stop someone from spotlighting.
    public async Task StopImageSpotlightAsync(string spotlightId, bool notifyServices = true)
    {
        _logger.LogTrace("SpotlightImageService.StopImageSpotlight - [ " + spotlightId);
        var spotlightedImage = SpotlightedImages.FirstOrDefault(si => si.SpotlightId == spotlightId);
        if (spotlightedImage != null)
        {
            // SpotlightStopping is sent while the entry is still in the list. SpotlightStopped
            // follows the container delete only when notifyServices is true; local stops pass true
            // as the message's last argument, remote removals pass false.
            MessengerService.Send(new SpotlightImageMessage(SpotlightImageMessageType.SpotlightStopping, spotlightedImage, true));
            SpotlightedImages.Remove(spotlightedImage);
            _logger.LogTrace("SpotlightImageService.StopImageSpotlight - REMOVE " + spotlightId);
            OnPropertyChanged(nameof(SpotlightedImages));
            if (_callSharedMapContainer != null)
            {
                _logger.LogTrace("SpotlightImageService.StopImageSpotlight - REMOVE REMOTE " + spotlightId);
                await _callSharedMapContainer.RemoveSpotlightImage(spotlightedImage.Key);
            }

            if (notifyServices)
            {
                MessengerService.Send(new SpotlightImageMessage(SpotlightImageMessageType.SpotlightStopped, spotlightedImage, true));
            }
        }
        _logger.LogTrace("SpotlightImageService.StopImageSpotlight - ]");
    }

    public bool IsImageBeingSpotlighted(string collecitionId, string imageId)
    {
        var exists = SpotlightedImages.Exists(si => si.CollectionId == collecitionId && si.ImageId == imageId);
        return exists;
    }

    /// <summary>
    /// Returns the user's first entry, or null when the user has none.
    /// </summary>
    public SpotlightedImage? GetSpotlightedImageForUser(string userid)
    {
        var spotlightedImage = SpotlightedImages.FirstOrDefault(si => si.UserId == userid);
        return spotlightedImage;
    }

    /// <summary>
    /// Ignores payloads that deserialize to null or whose Key differs from the map key. An entry
    /// with the same Key is replaced rather than duplicated, and the image fetch follows the same
    /// Loading/Loaded rule as local starts.
    /// </summary>
    internal void StartRemoteImageSpotlight(string imageKey, string jsonSpotlightImage)
    {
        _logger.LogTrace("SpotlightImageService.StartRemoteImageSpotlight - [ " + imageKey);
        var remoteSpotlightedImage = JsonSerializer.Deserialize<SpotlightedImage>(jsonSpotlightImage);
        if (remoteSpotlightedImage != null && remoteSpotlightedImage.Key == imageKey)
        {
            var existing = SpotlightedImages.FirstOrDefault(si => si.Key == remoteSpotlightedImage.Key);
            if (existing != null)
            {
                SpotlightedImages.Remove(existing);
            }
            _logger.LogTrace("SpotlightImageService.StartRemoteImageSpotlight - ADD " + imageKey);
            SpotlightedImages.Add(remoteSpotlightedImage);
            remoteSpotlightedImage.Image = _imageService.GetImage(remoteSpotlightedImage.DriveId, remoteSpotlightedImage.ImageId, remoteSpotlightedImage.GuestToken, true);
            remoteSpotlightedImage.LoadStatus = string.IsNullOrEmpty(remoteSpotlightedImage.Image) ? SpotlightImageLoadStatus.Loading : SpotlightImageLoadStatus.Loaded;
            OnPropertyChanged(nameof(SpotlightedImages));
        }
        _logger.LogTrace("SpotlightImageService.StartRemoteImageSpotlight - ] " + imageKey);
    }

    /// <summary>
    /// Only the key is known here, so a placeholder with empty remaining fields is built from it
    /// just to get a comparable Key. A matching entry is removed and SpotlightStopped is sent; the
    /// container is left alone, since the removal came from it.
    /// </summary>
    internal void StopRemoteImageSpotlight(string imageKey)
    {
        _logger.LogTrace("SpotlightImageService.StopRemoteImageSpotlight - [ " + imageKey);
        SpotlightedImage? tempRemoteSpotlightedImage = SpotlightedImage.FromKey(imageKey, string.Empty, string.Empty, string.Empty);
        if (tempRemoteSpotlightedImage != null)
        {
            var existing = SpotlightedImages.FirstOrDefault(si => si.Key == tempRemoteSpotlightedImage.Key);
            if (existing != null)
            {
                _logger.LogTrace("SpotlightImageService.StopRemoteImageSpotlight - REMOVED " + imageKey);
                SpotlightedImages.Remove(existing);
                OnPropertyChanged(nameof(SpotlightedImages));
                MessengerService.Send(new SpotlightImageMessage(SpotlightImageMessageType.SpotlightStopped, existing, false));
            }
        }
        _logger.LogTrace("SpotlightImageService.StopRemoteImageSpotlight - ] " + imageKey);
    }

    #endregion
}
