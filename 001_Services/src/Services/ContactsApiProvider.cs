/*
 * Fetches one page of contacts from the users API with a GET to api/contacts plus the filter's
 * query string, and deserializes the JSON body.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Json;

using Microsoft.Extensions.Logging;

using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.Contacts;

namespace Selrodex.UnifiedClient.Services;

internal class ContactsApiProvider : IContactsApiProvider
{
    private const string Endpoint = "api/contacts";
    private readonly HttpClient _client;
    private readonly ILogger<ContactsApiProvider> _logger;

    public ContactsApiProvider(IHttpClientFactory httpClientFactory, ILogger<ContactsApiProvider> logger)
    {
        // The relative Endpoint is resolved against the base address of this named client.
        _client = httpClientFactory.CreateClient("USERS_API"); ;
        _logger = logger;
    }
    
    public async Task<PagedContactResult?> QueryContactsAsync(ContactsQueryFilter query, CancellationToken cancellationToken)
    {
        try
        {
            // Any failure, including a non-success status from EnsureSuccessStatusCode, bad JSON
            // or cancellation, is logged and returns null, so callers must treat null as failure.
            var response = await _client.GetAsync($"{Endpoint}{query.ToQueryString()}", cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<PagedContactResult>(cancellationToken);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "QueryContactsAsync: Query failed");
        }

        return null;
    }
}
