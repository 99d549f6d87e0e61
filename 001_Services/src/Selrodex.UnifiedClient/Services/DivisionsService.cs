/*
 * Sends JSON create, read, update and delete requests to the relative "api/teams" endpoint through
 * the HTTP client named "USERS_API". Every method catches any exception, logs it, and returns
 * null, or false for delete, so callers must check the result instead of catching. Get, create and
 * update call EnsureSuccessStatusCode, which turns a non-success status into an exception on that
 * same logged path. Delete instead returns the status flag directly.
 */
using System.Net.Http.Json;
using Selrodex.UnifiedClient.Services.Models;
using Microsoft.Extensions.Logging;

namespace Selrodex.UnifiedClient.Services;

public class DivisionsService : ServiceBase, IDivisionsService
{
    private const string Endpoint = "api/teams";
    private readonly HttpClient _httpClient;
    private readonly ILogger<DivisionsService> _logger;

    public DivisionsService(
        IHttpClientFactory httpClientFactory,
        ILogger<DivisionsService> logger,
        IBaseServices baseServices) : base(baseServices)
    {
        // Requests use relative paths, so this named client needs a BaseAddress where it is
        // registered; without one every call throws and ends in the catch blocks.
        _httpClient = httpClientFactory.CreateClient("USERS_API");
        _logger = logger;
    }

    public async Task<List<Division>?> GetDivisionsAsync()
    {
        try
        {
            var response = await _httpClient.GetAsync(Endpoint);
            response.EnsureSuccessStatusCode();
            // This can also yield null when the response body is the JSON literal null, which
            // callers cannot tell apart from a logged failure.
            return await response.Content.ReadFromJsonAsync<List<Division>>();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "GetDivisionsAsync: Failed to get divisions.");
        }
        // Reached only after an exception has been caught and logged.
        return null;
    }

    public async Task<Division?> CreateDivisionAsync(DivisionRequest request)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync(Endpoint, request);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<Division>();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "CreateDivisionAsync: Failed to create division.");
        }
        return null;
    }

    public async Task<Division?> UpdateDivisionAsync(string id, DivisionRequest request)
    {
        try
        {
            // The id is appended as a path segment, so "42" targets api/teams/42 with a PATCH
            // carrying the request body as JSON.
            var response = await _httpClient.PatchAsJsonAsync($"{Endpoint}/{id}", request);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<Division>();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "UpdateDivisionAsync: Failed to update division.");
        }
        return null;
    }

    public async Task<bool> DeleteDivisionAsync(string id)
    {
        try
        {
            var response = await _httpClient.DeleteAsync($"{Endpoint}/{id}");
            // A non-success status does not throw here and simply returns false; only transport
            // errors or cancellation reach the catch.
            return response.IsSuccessStatusCode;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "DeleteDivisionAsync: Failed to delete division.");
        }
        return false;
    }
}
