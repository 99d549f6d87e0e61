/*
 * Wraps the user endpoints reached through the "USERS_API" client: lookup by external or user ids,
 * active-user count, paged search, favorites and user updates. Failure handling differs per
 * method. Most methods log and return an empty list, 0, false or null, but SearchAsync lets every
 * exception reach the caller. Several methods check the token after the response arrives and then
 * skip the status check and the body. State is an observable property that the constructor moves
 * from Initializing to Idle before it returns.
 */
using CommunityToolkit.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Services.Models;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services
{
    public partial class UserService : ServiceBase, IUserService
    {
        const string userEndpoint = "api/users";
        const string favoritesEndpoint = "api/favorites";
        const string userIdsSearchEndpoint = "api/users/search";
        const string userCountEndpoint = "api/users/count";
        /// <summary>
        /// Only SearchAsync uses these options, because it deserializes a raw string itself; every
        /// other method reads JSON through ReadFromJsonAsync instead.
        /// </summary>
        private static JsonSerializerOptions _serializationOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        };

        /// <summary>
        /// The toolkit generates a public State property with change notification from this field;
        /// the constructor assigns it twice, so observers can see both values.
        /// </summary>
        [ObservableProperty]
        private UserServiceState state;
        private readonly HttpClient _client;
        private readonly ILogger<UserService> _logger;

        public UserService(
            IBaseServices baseServices,
            ILogger<UserService> logger,
            IHttpClientFactory httpClientFactory)
            : base(baseServices)
        {
            State = UserServiceState.Initializing;

            _client = httpClientFactory.CreateClient("USERS_API");
            _logger = logger;

            // InitializeAsync finishes synchronously, so Initialization is already a completed
            // task and State is Idle when construction ends.
            Initialization = InitializeAsync();
        }

        private Task InitializeAsync()
        {
            State = UserServiceState.Idle;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Passes null for the user ids so that only the external ids filter the search. The result
        /// has one entry per user the server returned, and is empty whenever GetUsersAsync
        /// swallowed an error.
        /// </summary>
        public async Task<List<UseridMappingModel>> GetUserIdsFromExternalIdsAsync(
            ExternalIdType type,
            List<string> ids,
            CancellationToken cancellationToken)
        {
            var useridMappingModels = new List<UseridMappingModel>();
            var users = await GetUsersAsync(ids, null!, cancellationToken).ConfigureAwait(false);
            useridMappingModels.AddRange(users.Select(userMappingModel => new UseridMappingModel
            {
                ExternalId = userMappingModel.ExternalObjectId,
                UserId = userMappingModel.Id
            }));
            return useridMappingModels;
        }

        /// <summary>
        /// POSTs both id lists in one search body and copies the returned users into retVal. Only
        /// HttpRequestException is caught here. A cancelled send, or a JSON error while reading the
        /// body, still propagates to the caller.
        /// </summary>
        public async Task<List<UserMappingModel>> GetUsersAsync(List<string> externalIds, List<string> userIds, CancellationToken cancellationToken)
        {
            List<UserMappingModel>? retVal = new();

            try
            {
                UserSearchParameters searchParams = new UserSearchParameters
                {
                    ObjectIds = externalIds,
                    UserIds = userIds
                };

                var request = new HttpRequestMessage(HttpMethod.Post, userIdsSearchEndpoint)
                {
                    Content = JsonContent.Create(searchParams)
                };

                var response = await _client.SendAsync(request, cancellationToken);

                // If cancellation was requested while the response was in flight, the status and
                // body are ignored and the empty list is returned.
                if (cancellationToken.IsCancellationRequested == false)
                {
                    response.EnsureSuccessStatusCode();
                    var foo = await response.Content.ReadFromJsonAsync<List<UserMappingModel>?>(cancellationToken);
                    // A JSON null body leaves retVal empty rather than returning null.
                    foo?.ForEach(retVal.Add);
                }
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError("Exception: {ExceptionMessage}", ex.Message);
            }

            return retVal;
        }

        /// <summary>
        /// An empty tenantId sends no query parameter; "t1" gives "api/users/count?tenantId=t1".
        /// The body must be a plain integer. A body that does not parse, an HTTP error or a
        /// cancellation all return 0, which callers cannot tell from a true count of zero.
        /// </summary>
        public async Task<int> GetActiveUserCount(string tenantId = "", CancellationToken cancellationToken = default)
        {
            var url = userCountEndpoint;
            if (!tenantId.IsNullOrEmpty())
            {
                url = QueryHelpers.AddQueryString(url, "tenantId", tenantId);
            }

            var request = new HttpRequestMessage(HttpMethod.Get, url);

            try
            {
                var response = await _client.SendAsync(request, cancellationToken);
                if (cancellationToken.IsCancellationRequested == false)
                {
                    response.EnsureSuccessStatusCode();
                    var countResponse = await response.Content.ReadAsStringAsync();
                    if (int.TryParse(countResponse, out var count))
                    {
                        return count;
                    }

                    _logger.LogError("Unable to parse response: {countResponse}", countResponse);
                }
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError("Exception: {ExceptionMessage}", ex.Message);
            }

            return 0;
        }

        /// <summary>
        /// Returns null on any failure but an empty list when the body is JSON null, so a caller
        /// can tell an error from having no favorites.
        /// </summary>
        public async Task<List<UserMappingModel>?> LoadFavoritesAsync(
            CancellationToken cancellationToken)
        {
            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri(favoritesEndpoint, UriKind.Relative),
            };

            try
            {
                var response = await _client.SendAsync(request, cancellationToken);
                response.EnsureSuccessStatusCode();

                return await response.Content.ReadFromJsonAsync<List<UserMappingModel>>(cancellationToken) ?? new List<UserMappingModel>();
            }
            catch (Exception ex)
            {
                _logger.LogError("Exception: {ExceptionMessage}", ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Sends the external ids as a JSON body on a DELETE. A non-success status is returned as
        /// false instead of being thrown.
        /// </summary>
        public async Task<bool> RemoveFavoritesAsync(
           List<string> extIds, CancellationToken cancellationToken)
        {
            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Delete,
                RequestUri = new Uri(favoritesEndpoint, UriKind.Relative),
                Content = JsonContent.Create(extIds)
            };
            try
            {
                var response = await _client.SendAsync(request, cancellationToken);

                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                _logger.LogError("Exception: {ExceptionMessage}", ex.Message);
            }

            return false;
        }

        /// <summary>
        /// A cancellation seen after the response arrives returns false, even if the server already
        /// stored the favorites.
        /// </summary>
        public async Task<bool> AddFavoritesAsync(
            List<string> extIds, CancellationToken cancellationToken)
        {
            try
            {
                var response = await _client.PostAsync(favoritesEndpoint, JsonContent.Create(extIds), cancellationToken);

                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                response.EnsureSuccessStatusCode();

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("Exception: {ExceptionMessage}", ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Builds the query in a fixed order; tenantId "t1", no search term, page 2, pageSize 20,
        /// orderBy ["name","email"] gives
        /// "api/users?tenantId=t1&amp;page=2&amp;pageSize=20&amp;orderBy=name&amp;orderBy=email".
        /// There is no catch block, so status and JSON errors reach the caller.
        /// </summary>
        public async Task<PaginationResult<UserMappingModel>?> SearchAsync(
            string tenantId,
            string? searchTerm,
            IList<string>? orderBy,
            int page,
            int pageSize,
            CancellationToken cancellationToken)
        {
            var url = userEndpoint;

            url = QueryHelpers.AddQueryString(url, "tenantId", tenantId);
            // Only null leaves out the search term; an empty string is still sent as
            // "searchTerm=".
            if (searchTerm != null)
            {
                url = QueryHelpers.AddQueryString(url, "searchTerm", searchTerm);
            }
            url = QueryHelpers.AddQueryString(url, "page", page.ToString());
            url = QueryHelpers.AddQueryString(url, "pageSize", pageSize.ToString());

            foreach (var orderByElement in orderBy ?? Enumerable.Empty<string>())
            {
                url = QueryHelpers.AddQueryString(url, "orderBy", orderByElement);
            }

            var request = new HttpRequestMessage(HttpMethod.Get, url);

            var response = await _client.SendAsync(request, cancellationToken);
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();
            // A body of JSON null deserializes to null, which is returned as is.
            var results = JsonSerializer.Deserialize<PaginationResult<UserMappingModel>>(content, _serializationOptions);

            return results;
        }

        public async Task<UserMappingModel?> UpdateUserAsync(UserUpdateRequest update)
        {
            try
            {
                // The id is placed directly in the path, so the endpoint becomes "api/users/{Id}".
                var response = await _client.PatchAsJsonAsync($"{userEndpoint}/{update.Id}", update);

                response.EnsureSuccessStatusCode();

                return await response.Content.ReadFromJsonAsync<UserMappingModel>();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to update user.");
            }

            return null;
        }
    }

    /// <summary>
    /// Request body for the id search, serialized by JsonContent.Create with its default options;
    /// either list may be null.
    /// </summary>
    internal class UserSearchParameters
    {
        public List<string> ObjectIds { get; set; }

        public List<string> UserIds { get; set; }
    }
}
