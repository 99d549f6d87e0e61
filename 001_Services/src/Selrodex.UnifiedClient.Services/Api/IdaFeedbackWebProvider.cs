/*
 * Wraps a feedback web API reached through the named "IDA_API" HTTP client. It can fetch one
 * feedback record by id, post a new or changed record, and run a paged search. Each call builds a
 * relative request, sends it and throws on a non-success status. It then deserializes the JSON
 * body with the shared camelCase options, so a JSON null body comes back as a null result.
 */
using Selrodex.UnifiedClient.Services.Models.CognitiveSearch;
using Selrodex.UnifiedClient.Services.Models.Ida;
using Microsoft.AspNetCore.WebUtilities;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace Selrodex.UnifiedClient.Services
{
    public class IdaFeedbackWebProvider : IIdaFeedbackWebProvider
    {
        private readonly HttpClient _httpClient;
        public IdaFeedbackWebProvider(IHttpClientFactory httpClientFactory)
        {
            // Relative paths such as "api/feedback" resolve against the base address configured
            // for this named client.
            _httpClient = httpClientFactory.CreateClient("IDA_API");
        }

        public async Task<DocumentFeedback?> GetDocumentFeedbackAsync(string tenantId, string feedbackId)
        {
            try
            {
                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, $"api/feedback/{feedbackId}");

                var response = await _httpClient.SendAsync(httpRequestMessage);
                // A non-success status throws HttpRequestException carrying the status code. The
                // filter below turns only a 404 into a null result, and every other failure
                // reaches the caller.
                response.EnsureSuccessStatusCode();
                var document = await response.Content.ReadAsStringAsync();
                
                return JsonSerializer.Deserialize<DocumentFeedback>(document, _serializationOptions);
            }
            catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }

        public async Task<DocumentFeedback?> AddOrUpdateDocumentFeedbackAsync(string tenantId, DocumentFeedback feedback)
        {
            // The body is serialized with default options, so property names keep their declared
            // C# casing, while the response is read with the camelCase options.
            var feedbackJson = JsonSerializer.Serialize(feedback);
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, $"api/feedback")
            {
                Content = new StringContent(feedbackJson, Encoding.UTF8, "application/json")
            };

            var response = await _httpClient.SendAsync(httpRequestMessage);
            response.EnsureSuccessStatusCode();
            var document = await response.Content.ReadAsStringAsync();

            return JsonSerializer.Deserialize<DocumentFeedback>(document, _serializationOptions);
        }

        public async Task<IdaFeedbackSearchResults?> SearchDocuments(
            string tenantId,
            string indexId,
            string searchText,
            IEnumerable<DocumentType> documentTypes,
            IList<string> orderBy,
            int page,
            int pageSize,
            CancellationToken ct)
        {
            var url = $"api/feedback/search";
            // Each AddQueryString call escapes the value and appends it with ? or &. For tenant
            // "t1", index "i1", text "abc", page 2 and size 20 the path becomes
            // api/feedback/search?tenantId=t1&indexId=i1&searchText=abc&page=2&pageSize=20.
            url = QueryHelpers.AddQueryString(url, "tenantId", tenantId);
            url = QueryHelpers.AddQueryString(url, "indexId", indexId);
            url = QueryHelpers.AddQueryString(url, "searchText", searchText);
            url = QueryHelpers.AddQueryString(url, "page", page.ToString());
            url = QueryHelpers.AddQueryString(url, "pageSize", pageSize.ToString());

            // Each sort key and document type is added as a repeated parameter, as in
            // orderBy=name&orderBy=date. Empty lists add nothing, and enum values are sent by
            // their names.
            foreach (var o in orderBy)
            {
                url = QueryHelpers.AddQueryString(url, "orderBy", o);
            }

            foreach (var t in documentTypes)
            {
                url = QueryHelpers.AddQueryString(url, "documentType", t.ToString());
            }

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, url);
            
            var response = await _httpClient.SendAsync(httpRequestMessage, ct);
            response.EnsureSuccessStatusCode();
            var results = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<IdaFeedbackSearchResults>(results, _serializationOptions);
        }

        /// <summary>
        /// Static, so every instance shares one options object and its cached metadata; camelCase
        /// JSON names bind to PascalCase properties.
        /// </summary>
        private static JsonSerializerOptions _serializationOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };
    }
}
