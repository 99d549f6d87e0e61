/*
 * Reads and updates the current tenant over HTTP through the client named "USERS_API", with both
 * calls going to the same relative endpoint. Each method sends its request, throws on a
 * non-success status and deserializes the JSON body into a Tenant. Any exception, whether from
 * transport, status or JSON, is logged and turned into a null result, so callers cannot tell these
 * failures apart.
 */
using Selrodex.UnifiedClient.Services.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services
{
    public class TenantService : ServiceBase, ITenantService
    {
        private const string Endpoint = "api/tenant";
        private readonly HttpClient _httpClient;
        private readonly ILogger<TenantService> _logger;

        public TenantService(IHttpClientFactory httpClientFactory, ILogger<TenantService> logger, IBaseServices baseServices) : base(baseServices)
        {
            // The relative Endpoint only resolves because the named client carries a base address;
            // the service keeps no URL of its own.
            _httpClient = httpClientFactory.CreateClient("USERS_API");
            _logger = logger;
        }

        public async Task<Tenant?> GetTenantAsync()
        {
            try
            {
                var response = await _httpClient.GetAsync(Endpoint);

                response.EnsureSuccessStatusCode();

                return await response.Content.ReadFromJsonAsync<Tenant>();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "GetTenantAsync: Failed to get tenant.");
            }

            return null;
        }

        public async Task<Tenant?> UpdateTenantAsync(TenantRequest request)
        {
            try
            {
                // Sends the request as a JSON PATCH body and expects the server to reply with the
                // whole updated tenant, which is returned as is.
                var response = await _httpClient.PatchAsJsonAsync(Endpoint, request);

                response.EnsureSuccessStatusCode();

                return await response.Content.ReadFromJsonAsync<Tenant>();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "UpdateTenantAsync: Failed to update tenant.");
            }

            return null;
        }
    }
}
