using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.Utility.Extensions;
using Newtonsoft.Json;
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http.Headers;

namespace Selrodex.UnifiedClient.Services.Services.PushNotifications
{
    /// <summary>
    /// Provides access to the push notifications API for registering devices.
    /// </summary>
    public class PushNotificationsApiWebProvider : IPushNotificationsApiWebProvider
    {
        private readonly IHttpClientFactory httpClientFactory;

        /// <summary>
        /// Constructor for PushNotificationsApiWebProvider.
        /// </summary>
        /// <param name="httpClientFactory"></param>
        public PushNotificationsApiWebProvider(IHttpClientFactory httpClientFactory)
        {
            this.httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// Registers the device token.
        /// </summary>
        /// <param name="applicationId">Callee identifier obtained from Azure portal.</param>
        /// <param name="deviceId">Device identifier.</param>
        /// <param name="encryptionKey">Encryption Key.</param>
        /// <param name="deviceToken">Device Token.</param>
        /// <param name="platform">Device platform.</param>
        /// <returns></returns>
        public async Task<bool> RegisterAsync(string applicationId, string deviceId, string encryptionKey, string deviceToken, PushRegistrationPlatform platform)
        {
            var request = new RegisterPushTokenRequest { DeviceInfo = new PushRegistrationDevice { 
                ApplicationId = applicationId, 
                DeviceId = deviceId, 
                EncryptionKey = encryptionKey, 
                Platform = platform,
                DeviceToken = deviceToken } };

            string json = JsonConvert.SerializeObject(request);

            var content = new StringContent(json, Encoding.UTF8, "application/json");

            var result = await SendRequestAsync<object>(HttpMethod.Post, content, "add-device-token");

            return result.StatusCode.IsSuccessStatusCode();
        }

        /// <summary>
        /// Removes the signed-in user's device registrations.
        /// </summary>
        public async Task UnregisterAsync()
        {
            await SendRequestAsync<object>(HttpMethod.Post, new StringContent("{}", Encoding.UTF8, "application/json"), "remove-device-token");
        }

        /// <summary>
        /// Gets the public key for WebPush.
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        public async Task<string> GetWebPushPublicKeyAsync(string applicationId)
        {
            var request = new WebPushPublicKeyRequest
            {
                DeviceInfo = new PushRegistrationDevice
                {
                    ApplicationId = applicationId
                }
            };
            string json = JsonConvert.SerializeObject(request);
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");
            return (await SendRequestAsync<string>(HttpMethod.Post, content, "get-web-push-public-key")).ResultObj;
        }

        /// <summary>
        /// Sends an API request to the Push Notifications server.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="method"></param>
        /// <param name="content"></param>
        /// <param name="action"></param>
        /// <returns>Result holding the response, or the status code on failure</returns>
        private async Task<PushApiResult<T>> SendRequestAsync<T>(HttpMethod method, HttpContent content, string action) where T : class
        {
            PushApiResult<T> result = new PushApiResult<T>();

            try
            {
                var client = httpClientFactory.CreateClient("PUSH_NOTIFICATIONS_API");

                var req = new HttpRequestMessage()
                {
                    Method = method,
                    RequestUri = new Uri(action ?? "", UriKind.Relative),
                    Content = content
                };

                HttpResponseMessage response = await client.SendAsync(req);
                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                if (typeof(T) == typeof(string))
                    result.ResultObj = responseString as T;
                else
                    result.ResultObj = true as T;
            }
            catch (HttpRequestException ex)
            {
                Console.WriteLine("PushNotificationsApiWebProvider::SendRequestAsync: " + ex.Message);
                result.StatusCode = ex.StatusCode;
            }
            catch (Exception ex)
            {
                Console.WriteLine("PushNotificationsApiWebProvider::SendRequestAsync: " + ex.Message);
                result.StatusCode = null;
            }

            return result;
        }
    }
}
