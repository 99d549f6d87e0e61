/*
 * Wraps a browser-side image cache object reached through JS interop. The constructor configures
 * the module helper and subscribes to login messages. The cache object itself is created only by
 * HandleLoginMessage, on the first LoggedIn message, and is stored in _jsImageCache. Until then
 * every add, get, update and clear call does nothing, and the getters return null or an empty
 * array. A LoggedOut message clears all captured images but keeps the cache object, so a later
 * login reuses it instead of creating another.
 */
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.Services.Messages;
using CommunityToolkit.Mvvm.Messaging;
using static Selrodex.UnifiedClient.Services.ImageCacheNotificationCode;
using JSImageReference = Selrodex.UnifiedClient.Services.Models.Camera.JSImageReference;
using Selrodex.UnifiedClient.Services.Models.JS;

namespace Selrodex.UnifiedClient.Services
{
    public class ImageCacheService : ServiceBase<ImageCacheNotificationCode>, IImageCacheService
    {
        private bool disposed;
        private const string JSGetImageReferenceAsyncFunction = "getImageAsync";
        private const string JSAddImageReferenceAsyncFunction = "addImageAsync";
        private const string JSGetCapturedImageBlobFunction = "getCapturedImageBlobAsync";
        private const string JSClearCapturedImageReferenceFunction = "clearCapturedImage";
        private const string JSUpdateCapturedImageReferenceFunction = "updateCapturedImage";
        private const string JSClearAllCapturedImageReferencesFunction = "clearAllCapturedImages";

        private readonly IJSModuleHelper _jsImageCacheService;
        private readonly ILogger _logger;
        /// <summary>
        /// Null until a LoggedIn message has been handled and createImageCache has succeeded.
        /// </summary>
        public IJSObjectReference? JSImageCache { get => _jsImageCache; }
        private IJSObjectReference? _jsImageCache;

        public ImageCacheService(IBaseServices baseServices, IJSModuleHelper jsImageCacheService, ILogger<ImageCacheService> logger) : base(baseServices)
        {
            _jsImageCacheService = jsImageCacheService;
            // Configured before RegisterEvents, so the helper is ready by the time a login message
            // makes HandleLoginMessage call createImageCache.
            _jsImageCacheService.Initialize(GetType().Name, "./_content/Selrodex.UnifiedClient.Services.JS/js/");
            _logger = logger;

            RegisterEvents();
        }

        ~ImageCacheService()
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
            if (!disposed)
            {
                if (disposing)
                {
                    return;
                }

                disposed = true;
            }
        }

        /// <summary>
        /// A null reference or a missing cache makes this a silent no-op. Unlike the other calls,
        /// JS errors are not caught here and reach the caller.
        /// </summary>
        public async Task AddImageReferenceAsync(JSImageReference imageReference)
        {
            if (imageReference != null && _jsImageCache != null)
            {
                await _jsImageCache.InvokeVoidAsync(JSAddImageReferenceAsyncFunction, imageReference.Id, imageReference.BlobUrl, imageReference.Width, imageReference.Height);
            }
        }

        public async Task<JSImageReference?> GetImageReferenceAsync(string imageReference)
        {
            JSImageReference? jSImageReference = null;

            if (_jsImageCache != null)
            {
                jSImageReference = await _jsImageCache.InvokeAsync<JSImageReference>(JSGetImageReferenceAsyncFunction, imageReference);
            }

            return jSImageReference;
        }

        /// <summary>
        /// Returns an empty array when the cache does not exist yet, when the reference is null or
        /// empty, or when Guid.TryParse rejects it, so a value like "abc" never reaches JS. If the
        /// JS call throws, the error is logged and raised as ErrorRetrievingImageBytes, and the
        /// empty array is still returned.
        /// </summary>
        public async Task<byte[]> GetImageBytesAsync(string imageReference)
        {
            byte[] imageBytes = Array.Empty<byte>();

            if (_jsImageCache != null)
            {
                if (String.IsNullOrEmpty(imageReference) || !Guid.TryParse(imageReference, out _))
                {
                    return imageBytes;
                }

                try
                {
                    imageBytes = await _jsImageCache.InvokeAsync<byte[]>(JSGetCapturedImageBlobFunction, imageReference);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "GetImageBytesAsync: {Message}", e.Message);
                    NotificationHelper.RaiseError(ErrorRetrievingImageBytes, e);
                }
            }

            return imageBytes;
        }

        /// <summary>
        /// Failures are logged and raised as ErrorClearingImageReference instead of being thrown,
        /// so callers learn of them only through the notification.
        /// </summary>
        public async Task ClearImageReferenceAsync(string imageReference)
        {
            if (_jsImageCache != null)
            {
                try
                {
                    await _jsImageCache.InvokeVoidAsync(JSClearCapturedImageReferenceFunction, imageReference);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "ClearImageReferenceAsync: {Message}", e.Message);
                    NotificationHelper.RaiseError(ErrorClearingImageReference, e);
                }
            }
        }

        /// <summary>
        /// Only Id and BlobUrl are sent, so Width and Height are not passed to updateCapturedImage.
        /// Because the dereference sits inside the try, a null argument is also logged and raised
        /// as ErrorUpdatingImageReference.
        /// </summary>
        public async Task UpdateImageReferenceAsync(JSImageReference imageReference)
        {
            if (_jsImageCache != null)
            {
                try
                {
                    await _jsImageCache.InvokeVoidAsync(JSUpdateCapturedImageReferenceFunction, imageReference.Id, imageReference.BlobUrl);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "UpdateImageReferenceAsync: {Message}", e.Message);
                    NotificationHelper.RaiseError(ErrorUpdatingImageReference, e);
                }
            }
        }

        private void RegisterEvents()
        {
            MessengerService.Register<LoginMessage>(this, HandleLoginMessage);
        }

        /// <summary>
        /// Runs as an async void messenger callback, so each await is wrapped in try/catch, since
        /// an exception escaping here would reach no caller. A LoggedIn message with an existing
        /// cache does nothing, and a LoggedOut message before any cache exists is ignored.
        /// </summary>
        private async void HandleLoginMessage(object o, LoginMessage loginMessage)
        {
            if (_jsImageCache == null && loginMessage.Type == LoginMessageType.LoggedIn)
            {
                try
                {
                    _jsImageCache = await _jsImageCacheService.InvokeAsync<IJSObjectReference>("createImageCache");
                }
                catch (Exception e)
                {
                    // A failed creation is only logged, not raised, and leaves _jsImageCache null,
                    // so the next LoggedIn message tries again.
                    _logger.LogError(e, "HandleLoginMessage: {Message}", e.Message);
                }
            }
            else if (_jsImageCache != null)
            {
                if (loginMessage.Type == LoginMessageType.LoggedOut)
                {
                    try
                    {
                        await _jsImageCache.InvokeVoidAsync(JSClearAllCapturedImageReferencesFunction);
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "HandleLoginMessage: {Message}", e.Message);
                        // Reuses the ErrorClearingImageReference code that
                        // ClearImageReferenceAsync also raises.
                        NotificationHelper.RaiseError(ErrorClearingImageReference, e);
                    }
                }
            }
        }
    }
}
