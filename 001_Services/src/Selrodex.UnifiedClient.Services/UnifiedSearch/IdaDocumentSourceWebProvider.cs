/*
 * Turns document source operations into HTTP calls on a named client, with every route scoped
 * under the tenant's api/knowledge path. Each method builds a request, sends it, calls
 * EnsureSuccessStatusCode and deserializes the camel-cased JSON response. Not-found handling
 * differs by method: delete returns false, listing returns an empty list, the document URL lookup
 * falls back to its input, and the other methods let the exception reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.Services.Models;

namespace Selrodex.UnifiedClient.Services
{
    public class IdaDocumentSourceWebProvider : IIdaDocumentSourceProvider
    {
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Applied only when reading responses; the request bodies below are serialized with
        /// default options.
        /// </summary>
        private static JsonSerializerOptions _serializationOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
        
        public IdaDocumentSourceWebProvider(IHttpClientFactory httpClientFactory)
        {
            // The relative routes below resolve against the base address configured for this named
            // client.
            _httpClient = httpClientFactory.CreateClient("IDA_API");
        }

        /// <summary>
        /// True on a success status and false on 404. Any other failure throws to the service,
        /// which logs it and raises a notification.
        /// </summary>
        public async Task<bool> DeleteSourceAsync(string tenantId, string sourceId)
        {
            var request = new HttpRequestMessage(HttpMethod.Delete, $"api/knowledge/{tenantId}/sources/{sourceId}");
            try
            {
                var response = await _httpClient.SendAsync(request);
                // EnsureSuccessStatusCode throws an HttpRequestException carrying the status code,
                // which the when filter below tests.
                response.EnsureSuccessStatusCode();
                return true;
            }
            catch (HttpRequestException e) when (e.StatusCode == HttpStatusCode.NotFound)
            {
                return false;
            }
        }

        public async Task<IdaDocumentSource?> GetSourceAsync(string tenantId, string sourceId)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, $"api/knowledge/{tenantId}/sources/{sourceId}");
            var response = await _httpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();
            // A response body of JSON null deserializes to null, which the caller receives as a
            // missing source.
            return System.Text.Json.JsonSerializer.Deserialize<IdaDocumentSource>(await response.Content.ReadAsStringAsync(), _serializationOptions);
        }

        public async Task<IList<IdaDocumentSource>> GetSourcesAsync(string tenantId)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, $"api/knowledge/{tenantId}/sources");
            try
            {
                var response = await _httpClient.SendAsync(request);
                response.EnsureSuccessStatusCode();
                // A JSON null body becomes an empty list. A 404 also returns empty, which the
                // service's diff treats as every source having been deleted.
                return System.Text.Json.JsonSerializer.Deserialize<IList<IdaDocumentSource>>(await response.Content.ReadAsStringAsync(), _serializationOptions) ?? [];
            }
            catch (HttpRequestException e) when (e.StatusCode == HttpStatusCode.NotFound)
            {
                return [];
            }

        }

        public async Task<IdaDocumentSource?> UpdateSourceAsync(string tenantId, IdaDocumentSource source)
        {
            // The update is a PUT to the collection route, so the source Id travels only in the
            // body.
            var request = new HttpRequestMessage(HttpMethod.Put, $"api/knowledge/{tenantId}/sources")
            {
                Content = new StringContent(JsonSerializer.Serialize(source), Encoding.UTF8, "application/json")
            };
            var response = await _httpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();
            return System.Text.Json.JsonSerializer.Deserialize<IdaDocumentSource>(await response.Content.ReadAsStringAsync(), _serializationOptions);
        }

        public async Task<IdaDocumentSource?> CreateSourceAsync(string tenantId, IdaDocumentSource source)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, $"api/knowledge/{tenantId}/sources")
            {
                Content = new StringContent(JsonSerializer.Serialize(source), Encoding.UTF8, "application/json")
            };
            var response = await _httpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();
            return System.Text.Json.JsonSerializer.Deserialize<IdaDocumentSource>(await response.Content.ReadAsStringAsync(), _serializationOptions);
        }

        /// <summary>
        /// Only the status is checked, and no response body is read.
        /// </summary>
        public async Task BeginIndexSourceAsync(string tenantId, string Id)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, $"api/knowledge/{tenantId}/sources/{Id}/index");
            var response = await _httpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();
        }

        public async Task<string> GetDocumentUrlAsync(string tenantId, string baseUrl)
        {
            try
            {
                // The URL is encoded as a query value; for example "a b&c" is sent as "a+b%26c".
                var request = new HttpRequestMessage(HttpMethod.Get, $"api/knowledge/{tenantId}/sources/docUrl?url={WebUtility.UrlEncode(baseUrl)}");
                var response = await _httpClient.SendAsync(request);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                // A 404 or a FormatException falls back to the URL that was passed in; anything
                // else is rethrown with its original stack.
                if((ex is HttpRequestException re && re.StatusCode == HttpStatusCode.NotFound) || ex is FormatException)
                {
                    return baseUrl;
                }
                throw;
            }
        }
    }
}
