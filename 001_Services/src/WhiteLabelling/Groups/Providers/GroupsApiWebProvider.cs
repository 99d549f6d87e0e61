/*
 * Talks to the groups REST resource through the named HttpClient "GROUPS_API", using relative
 * paths under api/groups, so that client needs a BaseAddress. Every method catches every
 * exception, logs it, and returns a fallback value (an empty list, null or false), so network
 * errors, non-success statuses and deserialization errors all look alike to callers. Create and
 * update bodies are serialized with Newtonsoft.Json, while responses and the order body use
 * System.Net.Http.Json. Model property names therefore need to map correctly under both
 * serializers.
 */
using Selrodex.UnifiedClient.Utility;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using System.Net.Http.Json;
using System.Text;

namespace Selrodex.UnifiedClient.Services
{
   public class GroupsApiWebProvider : IGroupsApiWebProvider
   {
      private const string groupsEndpoint = "api/groups";
      private readonly HttpClient _client;
      private readonly ILogger<GroupsApiWebProvider> _logger;

      public GroupsApiWebProvider(ILogger<GroupsApiWebProvider> logger, IHttpClientFactory httpClientFactory)
      {
         _client = httpClientFactory.CreateClient("GROUPS_API");
         _logger = logger;
      }

      /// <summary>
      /// The null-coalescing return also covers a successful response whose body is JSON null, so
      /// the caller always gets a list.
      /// </summary>
      public async Task<List<Models.Group>> GetGroupsAsync()
      {
         var groups = new List<Models.Group>();
         var requestMessage = new HttpRequestMessage
         {
            Method = HttpMethod.Get,
            RequestUri = new Uri(groupsEndpoint, UriKind.Relative),
            Content = null
         };

         try
         {
            var response = await _client.SendAsync(requestMessage);
            response.EnsureSuccessStatusCode();
            groups = await response.Content.ReadFromJsonAsync<List<Models.Group>>();
         }
         catch (Exception e)
         {
            _logger.LogError(e, "GetGroupsAsync: {Message}", e.Message);
         }

         return groups ?? new List<Models.Group>();
      }

      /// <summary>
      /// The ID is put into the path as given; for example "abc" gives api/groups/abc.
      /// </summary>
      public async Task<Models.Group?> GetGroupByIdAsync(string groupId)
      {
         try
         {
            var response = await _client.GetAsync($"{groupsEndpoint}/{groupId}");
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<Models.Group>();
         }
         catch (Exception e)
         {
            _logger.LogError(e, "GetGroupByIdAsync: {Message}", e.Message);
         }
         return null;
      }

      /// <summary>
      /// Looks up a group by external ID using a prefixed path segment; for example "x1" gives
      /// api/groups/externalId:x1.
      /// </summary>
      public async Task<Models.Group?> GetGroupByExternalIdAsync(string externalId)
      {
         try
         {
            var response = await _client.GetAsync($"{groupsEndpoint}/externalId:{externalId}");
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<Models.Group>();
         }
         catch (Exception e)
         {
            _logger.LogError(e, "GetGroupByExternalIdAsync: {Message}", e.Message);
         }
         return null;
      }

      /// <summary>
      /// Sends an EntraGroup and reads the stored group back as a Models.Group. Returns null on any
      /// failure.
      /// </summary>
      public async Task<Models.Group?> CreateGroupAsync(Models.EntraGroup group)
      {
         var content = new StringContent(JsonConvert.SerializeObject(group), Encoding.UTF8, "application/json");
         try
         {
            var response = await _client.PostAsync(groupsEndpoint, content);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<Models.Group>();
         }
         catch (Exception e)
         {
            _logger.LogError(e, "CreateGroupAsync: {Message}", e.Message);
         }
         return null;
      }

      /// <summary>
      /// Sends the whole serialized group in a PATCH to api/groups/{group.Id}, so group.Id must be
      /// set.
      /// </summary>
      public async Task<Models.Group?> UpdateGroupAsync(Models.Group group)
      {
         var content = new StringContent(JsonConvert.SerializeObject(group), Encoding.UTF8, "application/json");
         try
         {
            var response = await _client.PatchAsync($"{groupsEndpoint}/{group.Id}", content);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<Models.Group>();
         }
         catch (Exception e)
         {
            _logger.LogError(e, "UpdateGroupAsync: {Message}", e.Message);
         }
         return null;
      }

      /// <summary>
      /// Returns true only when the delete returns a success status.
      /// </summary>
      public async Task<bool> DeleteGroupAsync(string groupId)
      {
         try
         {
            var result = await _client.DeleteAsync($"{groupsEndpoint}/{groupId}");
            result.EnsureSuccessStatusCode();
            return true;
         }
         catch (Exception e)
         {
            _logger.LogError(e, "DeleteGroupAsync: Failed to delete group {Id}, {Message}", groupId, e.Message);
         }
         return false;
      }

      /// <summary>
      /// Sends the IDs as a JSON array in the order the groups should take; for example ["b","a"]
      /// asks for group b before group a. Returns false on any failure.
      /// </summary>
      public async Task<bool> UpdateGroupsListOrderAsync(string[] reorderedGuids)
      {
         var requestMessage = new HttpRequestMessage
         {
            Method = HttpMethod.Patch,
            RequestUri = new Uri($"{groupsEndpoint}/order", UriKind.Relative),
            Content = JsonContent.Create(reorderedGuids)
         };

         try
         {
            var response = await _client.SendAsync(requestMessage);
            response.EnsureSuccessStatusCode();
            return true;
         }
         catch (Exception e)
         {
            _logger.LogError(e, "UpdateGroupsListOrderAsync: {Message}", e.Message);
         }
         return false;
      }
   }
}
