/*
 * Wraps the client-management REST endpoints under api/clients on the named CLIENT_API HttpClient.
 * Create, update and secret creation call EnsureSuccessStatusCode, so a non-success status throws
 * HttpRequestException; otherwise the JSON body is deserialized into the model. The two delete
 * methods return the success flag instead of throwing. Create and update send the model's ToDto
 * form rather than the model itself.
 */
using System.Net.Http.Json;

using Selrodex.UnifiedClient.Services.Models.ApiClient;

namespace Selrodex.UnifiedClient.Services.Services.ApiClient
{
    public class ApiClientWebProvider : IApiClientWebProvider
    {
        private const string clientsEndpoint = "api/clients";

        private readonly HttpClient _httpClient;

        public ApiClientWebProvider(IHttpClientFactory httpClientFactory)
        {
            // The relative endpoint paths below resolve against the base address configured for
            // this named client.
            var httpClient = httpClientFactory.CreateClient("CLIENT_API");
            _httpClient = httpClient;
        }

        public async Task<Models.ApiClient.ApiClient> CreateClientAsync(Models.ApiClient.ApiClient newClient, CancellationToken cancellationToken)
        {
            var response = await _httpClient.PostAsJsonAsync(clientsEndpoint, newClient.ToDto(), cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<Models.ApiClient.ApiClient>(cancellationToken);
        }

        public async Task<IEnumerable<Models.ApiClient.ApiClient>> ListClientsAsync(CancellationToken cancellationToken)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, clientsEndpoint);
            var response = await _httpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();
            var result = await response.Content.ReadFromJsonAsync<ApiClientList>(cancellationToken);
            // The list response wraps the clients in an ApiClientList object, and only its Clients
            // collection is returned.
            return result.Clients;
        }

        public async Task<bool> DeleteClientAsync(string clientId, CancellationToken cancellationToken)
        {
            var response = await _httpClient.DeleteAsync($"api/clients/{clientId}");
            return response.IsSuccessStatusCode;
        }

        public async Task<Models.ApiClient.ApiClient> UpdateClientAsync(Models.ApiClient.ApiClient client, CancellationToken cancellationToken)
        {
            var updateData = client.ToDto();
            // Sends the changes as a PATCH to the client's own path under api/clients.
            var response = await _httpClient.PatchAsJsonAsync($"api/clients/{client.Id}", updateData); 
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<Models.ApiClient.ApiClient>(cancellationToken);
        }

        public async Task<ApiClientSecret> CreateSecretAsync(string clientId, CancellationToken cancellationToken)
        {
            // The POST carries no body; only the client id in the path identifies which client
            // gets the new secret.
            var response = await _httpClient.PostAsync($"api/clients/{clientId}/secrets", null);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<ApiClientSecret>(cancellationToken);
        }

        public async Task<bool> DeleteSecretAsync(string clientId, string secretId, CancellationToken cancellationToken)
        {
            var response = await _httpClient.DeleteAsync($"{clientsEndpoint}/{clientId}/secrets/{secretId}");
            return response.IsSuccessStatusCode;
        }
    }
}
