using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.Image;
using Selrodex.UnifiedClient.Utility.Extensions;

namespace Selrodex.UnifiedClient.Services;

public partial class ImageService : ServiceBase<ImageNotificationCode>, IImageService
{
    #region fields

    /// <summary>
    /// Provider behind every fetch in this class: batched profile pictures, plus full images and
    /// thumbnails, each of which has a guest-access variant used as a fallback.
    /// </summary>
    private readonly IImageProvider _graphImageProvider;
    private readonly IIdentityService _identityService;
    private readonly IAppConfigurationService _appConfigurationService;

    private readonly ILogger<ImageService> _logger;
    /// <summary>
    /// Used only to read the tempauth token embedded in thumbnail URLs, so that a thumbnail cache
    /// entry expires when that token does.
    /// </summary>
    private readonly JwtSecurityTokenHandler _jwtSecurityTokenHandler;

    /// <summary>
    /// Each cache is keyed by ImageCacheItem.Id. Profile pictures use the user principal name, or
    /// the empty string for the current user. Images and thumbnails use the item id. All reads and
    /// writes happen under _cacheLock.
    /// </summary>
    private readonly ImageCacheItemList _profilePictureCache = new();
    private readonly ImageCacheItemList _imageCache = new();
    private readonly ImageCacheItemList _thumbnailCache = new();

    /// <summary>
    /// These queues hold requests made before loading may start. The profile picture queue also
    /// feeds the batch loop. All three, and _isProcessingProfilePhotoRequests, are guarded by
    /// _requestsLock.
    /// </summary>
    private readonly Queue<string> _profilePictureRequests = new();
    private readonly Queue<ImageRequest> _imageRequests = new();
    private readonly Queue<ImageRequest> _thumbnailRequests = new();

    /// <summary>
    /// The class never holds both locks at once, so cache lookups and queue work don't block each
    /// other.
    /// </summary>
    private readonly object _cacheLock = new();
    private readonly object _requestsLock = new();

    /// <summary>
    /// The toolkit's source generator turns this field into an observable State property that
    /// raises change notifications.
    /// </summary>
    [ObservableProperty]
    private ImageServiceState _state;
    /// <summary>
    /// True while a ProcessProfilePictureRequestsAsync loop runs, so at most one batch loop exists
    /// at a time.
    /// </summary>
    private bool _isProcessingProfilePhotoRequests;
    /// <summary>
    /// Starts true and only becomes false in ProcessAllRequestQueues. While it is true and the
    /// Graph scope is missing, image and thumbnail requests are queued instead of started.
    /// </summary>
    private bool _inLoginPeriod = true;
    /// <summary>
    /// One-shot timer created on a LoggedIn message; ProcessAllRequestQueues disposes it and clears
    /// the field.
    /// </summary>
    private Timer _loginTimer;

    #endregion

    #region ctor
    public ImageService(IBaseServices baseServices, IImageProvider graphProfilePictureProvider, IIdentityService identityService, IAppConfigurationService appConfigurationService, ILogger<ImageService> logger) 
        : base(baseServices)
    {
        // State stays Initializing until the end of the constructor; the identities callback below
        // drains queues only once State is Idle.
        State = ImageServiceState.Initializing;
        _graphImageProvider = graphProfilePictureProvider;
        _identityService = identityService;
        _appConfigurationService = appConfigurationService;
        _logger = logger;
        _jwtSecurityTokenHandler = new();

        // A change in identities can grant or revoke scopes. So the callback drains the queues,
        // which also ends the login period, and re-raises IsGraphApiEnabled.
        _identityService.RegisterPropertyChangedCallback(nameof(_identityService.Identities), () =>
        {
            if (State == ImageServiceState.Idle)
            {
                ProcessAllRequestQueues();
            }
            OnPropertyChanged(nameof(IsGraphApiEnabled));
        });

        MessengerService.Register<LoginMessage>(this, HandleLoginMessage);

        State = ImageServiceState.Idle;
        _logger.LogInformation("initialized");
    }

    private void HandleLoginMessage(object o, LoginMessage loginMessage)
    {
        if (loginMessage.Type == LoginMessageType.LoggedIn)
        {
            // Fires once, 30000 ms after login, because the period is Infinite. After that, queued
            // requests start even if the Graph scope was never granted.
            _loginTimer = new Timer(ProcessAllRequestQueues, null, 30000, Timeout.Infinite);
        }
    }

    /// <summary>
    /// The optional object parameter matches TimerCallback, so this serves as both timer callback
    /// and direct call. The timer and login flag are cleared first so CanStartProcessingRequests is
    /// true for the three drains.
    /// </summary>
    private void ProcessAllRequestQueues(object? stateInfo = null)
    {
        _loginTimer?.Dispose();
        _loginTimer = null;
        _inLoginPeriod = false;
        ProcessProfilePictureRequests();
        ProcessImageRequests();
        ProcessThumbnailRequests(CancellationToken.None);
    }

    #endregion

    #region public

    public virtual bool IsGraphApiEnabled =>
        _identityService.IsAuthorizedForScopes(IdentityType.Microsoft, "User.Read.All");

    /// <summary>
    /// Example: within 30 seconds of login and without User.Read.All, this is false and requests
    /// wait in the queues. Once either the scope is granted or the period ends, it is true.
    /// </summary>
    private bool CanStartProcessingRequests => IsGraphApiEnabled || !_inLoginPeriod;

    /// <summary>
    /// The current user is represented by the empty string, both in the request queue and as the
    /// cache id.
    /// </summary>
    public string GetCurrentUserProfilePicture()
    {
        return GetProfilePictureInternal();
    }

    /// <summary>
    /// An empty or null name returns at once, so it cannot collide with the current user's
    /// empty-string entry.
    /// </summary>
    public string GetContactProfilePicture(string userPrincipalName)
    {
        if (string.IsNullOrEmpty(userPrincipalName))
        {
            return string.Empty;
        }

        return GetProfilePictureInternal(userPrincipalName);
    }

    /// <summary>
    /// Returns a cached base64 picture if an unexpired one exists, else the empty string. A fresh
    /// result arrives later as a GotProfilePicture or FailedToGetProfilePicture message. The name
    /// is enqueued whether or not loading may start yet.
    /// </summary>
    private string GetProfilePictureInternal(string userPrincipalName = "")
    {
        CleanupCaches();

        var profilePicture = string.Empty;

        ImageCacheItem? cacheItem = null;
        lock (_cacheLock)
        {
            cacheItem = _profilePictureCache.Find(item => item.Id == userPrincipalName && !item.IsExpired);
        }

        // if pp has already been cached, return it
        if (cacheItem != null)
        {
            profilePicture = cacheItem.Image;
            // The message is sent on a background task, so subscribers hear of cache hits too.
            // This happens without running their handlers on the caller's thread before the
            // return.
            _ = Task.Run(() => MessengerService.Send(new ImageMessage(ImageMessageType.GotProfilePicture, cacheItem)));
        }
        else
        {
            lock (_requestsLock)
            {
                _profilePictureRequests.Enqueue(userPrincipalName);
            }
            // Starts the batch loop only if allowed and not already running; otherwise the name
            // waits in the queue.
            ProcessProfilePictureRequests();
        }

        return profilePicture;
    }

    /// <summary>
    /// Returns a cached image or the empty string; the real result comes through GotImage or
    /// FailedToGetImage messages. With ignoreCache true the Find predicate never matches, so a
    /// reload is forced.
    /// </summary>
    public string GetImage(string driveId, string itemId, string guestAccessToken = "", bool alwaysTryGuestAccess = false, bool ignoreCache = false)
    {
        CleanupCaches();

        var image = string.Empty;

        if (CanStartProcessingRequests)
        {
            ImageCacheItem? cacheItem = null;

            lock (_cacheLock)
            {
                cacheItem = _imageCache.Find(item => item.Id == itemId && !item.IsExpired && !ignoreCache);
            }

            // if image has already been cached, return it
            if (cacheItem != null)
            {
                image = cacheItem.Image;
                _ = Task.Run(() => MessengerService.Send(new ImageMessage(ImageMessageType.GotImage, cacheItem)));
            }
            else
            {
                // Fire-and-forget: the caller gets the empty string now and the image later by
                // message.
                _ = Task.Run(() => LoadImageAsync(driveId, itemId, guestAccessToken, alwaysTryGuestAccess));
            }

            // Also starts any requests queued earlier during the login period.
            ProcessImageRequests();
        }
        else
        {
            lock (_requestsLock)
            {
                // The queued request keeps the drive, item and guest options but not ignoreCache.
                // When replayed it loads directly, without a cache lookup.
                _imageRequests.Enqueue(new ImageRequest(driveId, itemId, guestAccessToken, alwaysTryGuestAccess));
            }
        }

        return image;
    }

    /// <summary>
    /// Works like GetImage for thumbnails. The token is passed to the provider and also stops the
    /// draining of queued thumbnail requests.
    /// </summary>
    public string GetThumbnail(string driveId, string itemId, CancellationToken cancellationToken, string guestAccessToken = "", bool alwaysTryGuestAccess = false, bool ignoreCache = false)
    {
        CleanupCaches();

        var image = string.Empty;

        if (CanStartProcessingRequests)
        {
            ImageCacheItem? cacheItem = null;

            lock (_cacheLock)
            {
                cacheItem = _thumbnailCache.Find(item => item.Id == itemId && !item.IsExpired && !ignoreCache);
            }

            // if thumbnail has already been cached, return it
            if (cacheItem != null)
            {
                image = cacheItem.Image;
                _ = Task.Run(() => MessengerService.Send(new ImageMessage(ImageMessageType.GotThumbnail, cacheItem)));
            }
            else
            {
                _ = Task.Run(() => LoadThumbnailAsync(driveId, itemId, cancellationToken, guestAccessToken, alwaysTryGuestAccess));
            }

            ProcessThumbnailRequests(cancellationToken);
        }
        else
        {
            lock (_requestsLock)
            {
                _thumbnailRequests.Enqueue(new ImageRequest(driveId, itemId, guestAccessToken, alwaysTryGuestAccess));
            }
        }

        return image;
    }

    #endregion

    #region private

    private void ProcessProfilePictureRequests()
    {
        if (CanStartProcessingRequests)
        {
            lock (_requestsLock)
            {
                // The flag is checked and set inside the same lock as the queue, so two concurrent
                // callers cannot both start a loop.
                if (!_isProcessingProfilePhotoRequests && _profilePictureRequests.Count > 0)
                {
                    _isProcessingProfilePhotoRequests = true;
                    _ = Task.Run(ProcessProfilePictureRequestsAsync);
                }
            }
        }
    }

    /// <summary>
    /// Each pass takes up to MaxBatchSize distinct names; the HashSet collapses duplicates.
    /// Example: queue [a, a, b] with MaxBatchSize 2 yields {a, b}, since the second a adds nothing.
    /// The loop ends on the first pass that finds the queue empty.
    /// </summary>
    private async Task ProcessProfilePictureRequestsAsync()
    {
        try
        {
            bool keepRunning = true;
            do
            {
                var usernames = new HashSet<string>();

                lock (_requestsLock)
                {
                    while (usernames.Count < _graphImageProvider.MaxBatchSize && _profilePictureRequests.Count > 0)
                    {
                        var username = _profilePictureRequests.Dequeue();
                        usernames.Add(username);
                    }
                }

                if (usernames.Count == 0)
                {
                    keepRunning = false;
                }
                else
                {
                    await LoadProfilePicturesAsync(usernames);
                }
            }
            while (keepRunning);
        }
        finally
        {
            // Reset in finally so that a failed load does not leave the flag set and block every
            // later batch.
            lock (_requestsLock)
            {
                _isProcessingProfilePhotoRequests = false;
            }
        }
    }

    /// <summary>
    /// Starts one unbatched load per queued request, each on its own task, then returns without
    /// awaiting them.
    /// </summary>
    private void ProcessImageRequests()
    {
        lock (_requestsLock)
        {
            while (_imageRequests.Count > 0)
            {
                var request = _imageRequests.Dequeue();
                _ = Task.Run(() => LoadImageAsync(request.DriveId, request.ItemId, request.GuestAccessToken, request.AlwaysTryGuestAccess));
            }
        }
    }

    private void ProcessThumbnailRequests(CancellationToken cancellationToken)
    {
        lock (_requestsLock)
        {
            // Stops dequeuing once the token is cancelled, leaving the rest queued. The same token
            // is handed to every request dequeued here, including ones queued by other callers.
            while (_thumbnailRequests.Count > 0 && !cancellationToken.IsCancellationRequested)
            {
                var request = _thumbnailRequests.Dequeue();
                _ = Task.Run(() => LoadThumbnailAsync(request.DriveId, request.ItemId, cancellationToken, request.GuestAccessToken, request.AlwaysTryGuestAccess));
            }
        }
    }

    /// <summary>
    /// Iterates backwards so RemoveAt does not shift entries that are still to be visited.
    /// </summary>
    private void CleanupCaches()
    {
        lock (_cacheLock)
        {
            for (int index = _profilePictureCache.Count - 1; index >= 0; index--)
            {
                var cacheItem = _profilePictureCache[index];
                if (cacheItem.IsExpired)
                {
                    _logger.LogDebug($"removed profile picture {cacheItem.Id} {cacheItem.Image.Length}");
                    _profilePictureCache.RemoveAt(index);
                }
            }

            for (int index = _imageCache.Count - 1; index >= 0; index--)
            {
                var cacheItem = _imageCache[index];
                if (cacheItem.IsExpired)
                {
                    _logger.LogDebug($"removed image {cacheItem.Id} {cacheItem.Image.Length}");
                    _imageCache.RemoveAt(index);
                }
            }

            for (int index = _thumbnailCache.Count - 1; index >= 0; index--)
            {
                var cacheItem = _thumbnailCache[index];
                if (cacheItem.IsExpired)
                {
                    _logger.LogDebug($"removed thumbnail {cacheItem.Id} {cacheItem.Image.Length}");
                    _thumbnailCache.RemoveAt(index);
                }
            }
        }
    }

    /// <summary>
    /// Results are keyed by requested name. Each success with a non-empty image is cached for one
    /// hour. An existing entry is updated in place, so anyone already holding that item sees the
    /// new picture.
    /// </summary>
    private async Task LoadProfilePicturesAsync(HashSet<string> usernames)
    {
        var resultDictionary = await _graphImageProvider.GetProfilePicturesAsync(usernames);

        foreach ((string itemId, ImageProviderResult result) in resultDictionary)
        {
            var image = result.ImageBase64 ?? string.Empty;
            if (result.IsSuccess && !string.IsNullOrEmpty(image))
            {
                ImageCacheItem cacheItem;

                lock (_cacheLock)
                {
                    DateTime expirationTime = DateTime.UtcNow.AddHours(1);
                    cacheItem = _profilePictureCache.Find(item => item.Id == itemId);
                    if (cacheItem == null)
                    {
                        cacheItem = new ImageCacheItem(itemId, image, expirationTime);
                        _profilePictureCache.Add(cacheItem);
                    }
                    else
                    {
                        cacheItem.Image = image;
                        cacheItem.ExpirationTime = expirationTime;
                    }
                }

                MessengerService.Send(new ImageMessage(ImageMessageType.GotProfilePicture, cacheItem));
            }
            else
            {
                // A failure carries an item with the id and an empty image, plus the provider's
                // result code mapped into the message.
                MessengerService.Send(new ImageMessage(ImageMessageType.FailedToGetProfilePicture, new ImageCacheItem(itemId, string.Empty), ImageMessage.FromImageProviderResultCode(result.ResultCode)));
            }
        }
    }

    /// <summary>
    /// Tries delegated access first, then falls back once to guest access if that failed. The
    /// fallback needs a guest token, alwaysTryGuestAccess, or
    /// UseOnlyDelegatedPermissionsForSharePointRead explicitly false. Missing settings count as
    /// true, so no fallback. withDelegatedAccess records which path produced the result.
    /// </summary>
    private async Task<string> LoadImageAsync(string driveId, string itemId, string guestAccessToken = "", bool alwaysTryGuestAccess = false)
    {
        var withDelegatedAccess = true;
        var result = await _graphImageProvider.GetImageAsync(driveId);

        if (!result.IsSuccess &&
            ((!string.IsNullOrWhiteSpace(guestAccessToken) || alwaysTryGuestAccess) ||
            !(_appConfigurationService.EffectiveSettings?.UseOnlyDelegatedPermissionsForSharePointRead?.EffectiveValue ?? true)))
        {
            withDelegatedAccess = false;
            result = await _graphImageProvider.GetImageAsGuestAsync(driveId, guestAccessToken);
        }

        var image = result.ImageBase64 ?? string.Empty;
        // A whitespace-only image counts as failure here and is not cached.
        if (result.IsSuccess && !string.IsNullOrWhiteSpace(image))
        {
            var cacheItem = CacheImage(image, itemId, withDelegatedAccess);
            MessengerService.Send(new ImageMessage(ImageMessageType.GotImage, cacheItem));
        }
        else
        {
            MessengerService.Send(new ImageMessage(ImageMessageType.FailedToGetImage, new ImageCacheItem(itemId, string.Empty), ImageMessage.FromImageProviderResultCode(result.ResultCode)));
        }

        return image;
    }

    /// <summary>
    /// Stores or refreshes the image under itemId with a one-hour expiry and returns the live cache
    /// entry. For an existing entry only the image and expiry change; readWithDelegatedAccess is
    /// applied only when a new entry is created.
    /// </summary>
    public ImageCacheItem CacheImage(string image, string itemId, bool readWithDelegatedAccess = false)
    {
        ImageCacheItem? cacheItem = null;
        lock (_cacheLock)
        {
            DateTime expirationTime = DateTime.UtcNow.AddHours(1);
            cacheItem = _imageCache.Find(item => item.Id == itemId);
            if (cacheItem == null)
            {
                cacheItem = new ImageCacheItem(itemId, image, expirationTime, readWithDelegatedAccess);
                _imageCache.Add(cacheItem);
                _logger.LogDebug($"added image {cacheItem.Id} {cacheItem.Image.Length}");
            }
            else
            {
                cacheItem.Image = image;
                cacheItem.ExpirationTime = expirationTime;
                _logger.LogDebug($"updated image {cacheItem.Id} {cacheItem.Image.Length}");
            }
        }

        return cacheItem;
    }

    /// <summary>
    /// Uses the same delegated-then-guest sequence as LoadImageAsync. What gets cached is the
    /// thumbnail's URL rather than base64 data, and its expiry is taken from the URL itself.
    /// </summary>
    private async Task<string> LoadThumbnailAsync(string driveId, string itemId, CancellationToken cancellationToken, string guestAccessToken = "", bool alwaysTryGuestAccess = false)
    {
        var withDelegatedAccess = true;
        var result = await _graphImageProvider.GetThumbnailAsync(driveId, cancellationToken);
        if (!result.IsSuccess &&
            ((!string.IsNullOrWhiteSpace(guestAccessToken) || alwaysTryGuestAccess) ||
            !(_appConfigurationService.EffectiveSettings?.UseOnlyDelegatedPermissionsForSharePointRead?.EffectiveValue ?? true)))
        {
            withDelegatedAccess = false;
            result = await _graphImageProvider.GetThumbnailAsGuestAsync(driveId, guestAccessToken, cancellationToken);
        }
        
        var image = result.ImageUrl ?? string.Empty;
        if (result.IsSuccess && !string.IsNullOrEmpty(image))
        {
            ImageCacheItem cacheItem;

            lock (_cacheLock)
            {
                // Computed inside the cache lock, so the URL's token is parsed while other cache
                // users wait.
                DateTime expirationTime = GetExpirationDateTime(image);
                cacheItem = _thumbnailCache.Find(item => item.Id == itemId);
                if (cacheItem == null)
                {
                    cacheItem = new ImageCacheItem(itemId, image, expirationTime, withDelegatedAccess);
                    _thumbnailCache.Add(cacheItem);
                }
                else
                {
                    cacheItem.Image = image;
                    cacheItem.ExpirationTime = expirationTime;
                    // Records which access path produced this URL, replacing the flag from any
                    // earlier load.
                    cacheItem.ReadWithDelegatedAccess = withDelegatedAccess;
                }
            }

            MessengerService.Send(new ImageMessage(ImageMessageType.GotThumbnail, cacheItem));
        }
        else
        {
            MessengerService.Send(new ImageMessage(ImageMessageType.FailedToGetThumbnail, new ImageCacheItem(itemId, string.Empty), ImageMessage.FromImageProviderResultCode(result.ResultCode)));
        }

        return image;
    }

    /// <summary>
    /// Reads the docid query value of the thumbnail URL and parses it as another absolute URI. It
    /// then reads that URI's tempauth value as a JWT without validating it, and returns its
    /// ValidTo. Any missing value or parse failure falls back to one hour from now.
    /// </summary>
    private DateTime GetExpirationDateTime(string thumbnailUrl)
    {
        try
        {
            var uri = new Uri(thumbnailUrl);
            var query = HttpUtility.ParseQueryString(uri.Query);
            var docid = query.Get("docid");

            if (!string.IsNullOrEmpty(docid))
            {
                var docUri = new Uri(docid);
                var docQuery = HttpUtility.ParseQueryString(docUri.Query);
                var tempauth = docQuery.Get("tempauth");

                if (!string.IsNullOrEmpty(tempauth))
                {
                    var jwt = _jwtSecurityTokenHandler.ReadJwtToken(tempauth);
                    if (jwt != null)
                    {
                        return jwt.ValidTo;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Exceptions whose message has this prefix are logged at debug level and all others at
            // error level. Both cases still fall back to a one-hour expiry.
            if (ex.Message.StartsWith("IDX12709"))
            {
                _logger.LogDebug(ex, "GetExpirationDateTime exception: {Message}", ex.Message);
            }
            else
            {
                _logger.LogError(ex, "GetExpirationDateTime exception: {Message}", ex.Message);
            }
        }

        return DateTime.UtcNow.AddHours(1);
    }

    /// <summary>
    /// Holds the arguments of a GetImage or GetThumbnail call that was deferred during the login
    /// period.
    /// </summary>
    private sealed class ImageRequest
    {
        public string DriveId;
        public string ItemId;
        public string GuestAccessToken;
        public bool AlwaysTryGuestAccess;

        public ImageRequest(string driveId, string itemId, string guestAccessToken = "", bool alwaysTryGuestAccess = false)
        {
            DriveId = driveId;
            ItemId = itemId;
            GuestAccessToken = guestAccessToken;
            AlwaysTryGuestAccess = alwaysTryGuestAccess;
        }
    }

    #endregion
}
