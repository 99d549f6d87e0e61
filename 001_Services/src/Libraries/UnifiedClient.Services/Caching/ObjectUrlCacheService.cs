/*
 * Keeps a set of object URLs the app has registered and revokes them through a JS module when they
 * are removed. AddObjectUrl only records a URL in _objectUrls, and RemoveObjectUrlAsync revokes
 * and forgets a URL only if it was recorded. Reading a URL's data goes straight to JS without
 * checking the set. On a LoggedOut message, received through MessengerService.RegisterAll, every
 * recorded URL is revoked and the set is emptied.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using System.Collections.Generic;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.JS;

namespace Selrodex.UnifiedClient.Services
{
    public class ObjectUrlCacheService : ServiceBase<ObjectUrlCacheNotificationCode>, IObjectUrlCacheService, IRecipient<LoginMessage>
    {
        private readonly IJSModuleHelper _jsObjectUrlCacheService;
        private readonly ILogger _logger;   
        /// <summary>
        /// A HashSet, so adding the same URL twice records it once and it is revoked once.
        /// </summary>
        private readonly HashSet<string> _objectUrls = new();

        public ObjectUrlCacheService(IBaseServices baseServices, IJSModuleHelper jsObjectUrlCacheService, ILogger<ObjectUrlCacheService> logger) : base(baseServices)
        {
            _jsObjectUrlCacheService = jsObjectUrlCacheService;
            _jsObjectUrlCacheService.Initialize(GetType().Name, "./_content/Selrodex.UnifiedClient.Services.JS/js/");
            _logger = logger;

            // InitializeAsync finishes synchronously, so Initialization has already completed when
            // the constructor returns.
            Initialization = InitializeAsync();
        }

        public void AddObjectUrl(string objectUrl)
        {
            _objectUrls.Add(objectUrl);
        }

        public async Task<byte[]> GetObjectUrlDataAsync(string objectUrl)
        {
            byte[] data = System.Array.Empty<byte>();

            try
            {
                // Only JSException is caught, and in that case the empty array is returned. Other
                // exceptions reach the caller.
                data = await _jsObjectUrlCacheService.InvokeAsync<byte[]>("getDataAsync", objectUrl);
            }
            catch (JSException e)
            {
                _logger.LogError(e, "Exception in GetObjectUrlDataAsync");
            }

            return data;
        }

        /// <summary>
        /// Removes the object url from the cache.
        /// </summary>
        public async Task RemoveObjectUrlAsync(string objectUrl)
        {
            if (_objectUrls.Contains(objectUrl))
            {
                // Revoking comes before removal, so if the JS call throws, the URL stays in the
                // set.
                await RevokeObjectUrlAsync(objectUrl);
                _objectUrls.Remove(objectUrl);
            }
            else
            {
                _logger.LogWarning("RemoveObjectUrl: object url was not in the cache.");
            }
        }

        public async void Receive(LoginMessage loginMessage) //async void here because it is an event callback
        {
            if (loginMessage.Type == LoginMessageType.LoggedOut)
            {
                await ClearObjectUrlCacheAsync();
            }
        }

        private Task InitializeAsync()
        {
            RegisterEvents();

            return Task.CompletedTask;
        }

        private void RegisterEvents()
        {
            MessengerService.RegisterAll(this);
        }

        private async Task ClearObjectUrlCacheAsync()
        {
            // Iterates over a copy because RemoveObjectUrlAsync removes entries from _objectUrls,
            // and changing a HashSet while enumerating it throws.
            foreach (string url in new List<string>(_objectUrls))
            {
                await RemoveObjectUrlAsync(url);
            }

            _objectUrls.Clear();
        }

        private async Task RevokeObjectUrlAsync(string objectUrl)
        {
            await _jsObjectUrlCacheService.InvokeVoidAsync("revokeObjectUrl", objectUrl);
        }

    }
}
